/*
 * Serializable record for one manager: its price, floor, skill and effect, cooldown and duration
 * counters, position, tier and skill callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class Profile
{
    public bool assign;
    public double price;
    public int floor;
    public int cooldown;
    public int maintain;
    public int effective;
    public int cooldownRemaining;
    public int maintainRemaining;
    public string skillTime;
    public Skill skill;
    public Position position;
    public Experience experience;

    public Action skillAction;
}
