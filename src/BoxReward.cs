using UnityEngine;
using System;

/// <summary>
/// Box reward per case.
/// </summary>
[Serializable]
public class BoxReward
{
    public GameObject RewardPrefab;

    public string RewardName;

    public string TextureName;
    /// <summary>
    /// Invoked when the reward is collected; may be null.
    /// </summary>
    public Action onCollect;

    public WeaponItem Weapon;
    /// <summary>
    /// Initializes a new instance of the <see cref="BoxReward"/> class.
    /// </summary>
    /// <param name="rewardPrefab">Reward prefab.</param>
    /// <param name="name">Description of reward.</param>
    /// <param name="textureName">Name of texture(if exist).</param>
    public BoxReward(GameObject rewardPrefab, string name, Action onCollect, string textureName = "", WeaponItem weapon = null)
    {
        this.RewardPrefab = rewardPrefab;
        this.RewardName = name;
        this.TextureName = textureName;
        this.onCollect = onCollect;
        this.Weapon = weapon;
    }
}
