/*
 * Base for daily task rewards: it holds the icon and label shown for the reward, and subclasses
 * define what a claim grants.
 */
using UnityEngine;

public abstract class TaskReward
{
    public string iconName;
    public string amountLabel;

    public TaskReward(string iconName = "", string label = "")
    {
        this.iconName = iconName;
        this.amountLabel = label;
    }

    public abstract void Claim(string reason);
}
