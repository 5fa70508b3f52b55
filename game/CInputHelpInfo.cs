/*
 * Pairs a help GameObject with a RequiresGamepad flag; Serializable lets Unity edit and save it as
 * inspector data.
 */
using System;
using UnityEngine;

[Serializable]
public class CInputHelpInfo
{
	public GameObject HelpObject;
	public bool RequiresGamepad;
}
