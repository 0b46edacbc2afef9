/*
 * Fills one overview row for a mine level and its manager, if any. Initialize sets the title from
 * the position and level, shows total extraction per second, and styles the manager border, icon,
 * experience text and skill details from the profile. Initialize stores the profile, which Active
 * later reads, so Initialize has to run first. Disabling the row destroys it, so each showing
 * needs a fresh, newly initialized row.
 */
using UnityEngine;
using UnityEngine.UI;

public class OverviewItem : MonoBehaviour
{
    /// <summary>
    /// Set by Initialize; null means no manager is assigned, and Active then does nothing.
    /// </summary>
    private Profile profile;

    [SerializeField]
    private Image iconSkill;
    [SerializeField]
    private Image managerIcon;
    [SerializeField]
    private Image managerBorder;
    [SerializeField]
    private Text title;
    [SerializeField]
    private Text experience;
    [SerializeField]
    private Text duration;
    [SerializeField]
    private Text effective;
    [SerializeField]
    private Text totalExtraction;

    [SerializeField]
    private Sprite juniorBorder;
    [SerializeField]
    private Sprite seniorBorder;
    [SerializeField]
    private Sprite executiveBorder;

    [SerializeField]
    private Sprite managerNull;

    [SerializeField] 
    private Color juniorColor;
    [SerializeField]
    private Color seniorColor;
    [SerializeField]
    private Color executiveColor;

    public void Initialize(Profile profile, Position position, double totalExtraction, int level)
    {
        this.profile = profile;

        switch (position)
        {
            case Position.Elevator:
                title.text = "Elevator " + "Level " + level;
                break;
            case Position.MineShaft:
                title.text = "Mine Shaft " + "Level " + level;
                break;
            case Position.Warehouse:
                title.text = "Warehouse " + "Level " + level;
                break;
        }
        // The rate is formatted by Utilities.ConvertCash and given a "/s" suffix.
        this.totalExtraction.text = Utilities.ConvertCash(totalExtraction) + "/s";

        // With no manager, the row gets the junior border and the placeholder avatar, and the
        // skill icon is hidden. The duration and effect texts and the experience color are not
        // touched on this path.
        if (profile == null)
        {
            managerBorder.sprite = juniorBorder;
            managerIcon.sprite = managerNull;
            iconSkill.gameObject.SetActive(false);
            experience.text = "No manager assign.";
        }
        else
        {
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
            experience.text = System.Enum.GetName(typeof(Experience), profile.experience);

            // The true variant of the skill sprite is used only when both cooldownRemaining and
            // maintainRemaining are zero; any remaining time on either gives the false variant.
            iconSkill.sprite = profile.cooldownRemaining == 0 && profile.maintainRemaining == 0 ? Manager.instance.GetSkillSprite(profile.skill, true) : Manager.instance.GetSkillSprite(profile.skill, false);
            duration.text = "Duration: " + Utilities.ConvertTime(profile.maintain);

            // UpgradeCost shows a percentage cut and every other skill shows a multiplier. For
            // example, effective 10 gives "-10% Upgrade Cost", and effective 2 with MiningSpeed
            // gives "x2 Mining Speed".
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
        }
    }

    /// <summary>
    /// Switches the icon to the false sprite unless there is no profile or the cooldown is still
    /// running. With a cooldownRemaining of 0, it switches even when maintainRemaining is above
    /// zero.
    /// </summary>
    public void Active()
    {
        if (profile == null)
            return;

        if (profile.cooldownRemaining > 0)
            return;

        iconSkill.sprite = Manager.instance.GetSkillSprite(profile.skill, false);
    }

    /// <summary>
    /// The row is destroyed rather than kept hidden, so it is never reused once disabled.
    /// </summary>
    private void OnDisable()
    {
        Destroy(gameObject);
    }
}
