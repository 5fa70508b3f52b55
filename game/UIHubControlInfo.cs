/*
 * Hub control panel using only the behaviour of the UIHubInfo base.
 */
using UnityEngine;
using InControl;

public class UIHubControlInfo : UIHubInfo
{
}
