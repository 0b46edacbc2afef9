/*
 * Fills one manager card from a Profile. Its experience picks the border sprite and label colour,
 * Manager supplies the avatar and skill icon, and its skill decides the effect line. The buttons
 * hand the profile back to Manager to assign, unassign or sell it, and the card deactivates itself
 * after assigning or unassigning.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProfileItem : MonoBehaviour
{
    /// <summary>
    /// Kept from Initialize because the buttons act on it, so Initialize must run before any click.
    /// </summary>
    private Profile profile;

    [SerializeField]
    private Image iconSkill;
    [SerializeField]
    private Image managerIcon;
    [SerializeField]
    private Image managerBorder;
    [SerializeField]
    private Text experience;
    [SerializeField]
    private Text duration;
    [SerializeField]
    private Text effective;

    [SerializeField]
    private Button assignButton;
    [SerializeField]
    private Button unassignButton;
    [SerializeField]
    private Button sellButton;

    [SerializeField]
    private Sprite juniorBorder;
    [SerializeField]
    private Sprite seniorBorder;
    [SerializeField]
    private Sprite executiveBorder;

    [SerializeField]
    private Color juniorColor;
    [SerializeField]
    private Color seniorColor;
    [SerializeField]
    private Color executiveColor;

    public void Initialize(Profile profile)
    {
        this.profile = profile;

        // A value outside these three cases leaves the prefab's own sprite and colour in place.
        switch (profile.experience)
        {
            case Experience.Junior:
                managerBorder.sprite = juniorBorder;
                experience.color = juniorColor;
                break;
            case Experience.Senior:
                managerBorder.sprite = seniorBorder;
                experience.color = seniorColor;
                break;
            case Experience.Executive:
                managerBorder.sprite = executiveBorder;
                experience.color = executiveColor;
                break;
        }

        managerIcon.sprite = Manager.instance.GetManagerAvatar(profile.experience);
        // The label is the enum name, so Experience.Senior shows as Senior.
        experience.text = System.Enum.GetName(typeof(Experience), profile.experience);
        iconSkill.sprite = Manager.instance.GetSkillSprite(profile.skill, true);
        // ConvertTime formats the maintain time, so 300 shows as 05:00 and 3723 as 01:02:03.
        duration.text = "Duration: " + Utilities.ConvertTime(profile.maintain);

        // UpgradeCost reads as a cut, so an effective of 20 shows -20% Upgrade Cost; the other
        // skills show a multiplier such as x2 Mining Speed.
        switch (profile.skill)
        {
            case Skill.UpgradeCost:
                effective.text = "-" + profile.effective.ToString() + "% Upgrade Cost";
                break;
            case Skill.MiningSpeed:
                effective.text = "x" + profile.effective.ToString() + " Mining Speed";
                break;
            case Skill.LoadingSpeed:
                effective.text = "x" + profile.effective.ToString() + " Loading Speed";
                break;
            case Skill.WalkingSpeed:
                effective.text = "x" + profile.effective.ToString() + " Walking Speed";
                break;
            case Skill.MovementSpeed:
                effective.text = "x" + profile.effective.ToString() + " Movement Speed";
                break;
            case Skill.LoadExpansion:
                effective.text = "x" + profile.effective.ToString() + " Load Expansion";
                break;
        }

        // An assigned profile offers only Unassign, and an unassigned one offers Assign and Sell.
        assignButton.gameObject.SetActive(!profile.assign);
        unassignButton.gameObject.SetActive(profile.assign);
        sellButton.gameObject.SetActive(!profile.assign);
    }

    public void Assign()
    {
        // The flag is set before Manager.Assign runs, so Manager already sees the profile as
        // assigned.
        profile.assign = true;
        gameObject.SetActive(false);
        Manager.instance.Assign(profile, profile.position);
    }

    public void Unassign()
    {
        profile.assign = false;
        gameObject.SetActive(false);
        Manager.instance.Unassign(profile, profile.position);
    }

    public void Sell()
    {
        // Selling goes through Manager's confirmation with this card's object, and the assign flag
        // is left unchanged here.
        Manager.instance.SellConfirm(profile, gameObject);
    }
}
