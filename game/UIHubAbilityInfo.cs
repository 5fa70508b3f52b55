/*
 * Hub ability panel using only the behaviour of the UIHubInfo base.
 */
using UnityEngine;

public class UIHubAbilityInfo : UIHubInfo
{
}
