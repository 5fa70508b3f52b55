/*
 * Drives the hub menu as a panel switcher. ShowInfoUI activates one info panel, or the main panel
 * when given null, and keeps a stack of the panels it replaced, so a null call steps back. Start
 * opens the game-won panel if the game is won and the panel hasn't been seen yet, otherwise the
 * main panel. Update turns several cancel inputs into a null call. HubSelectableActivated maps
 * menu command strings onto panels.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using InControl;

public class UIHub : MonoBehaviour
{
	public GameObject MainPanelObject;
	public UIHubControlInfo HubControlUI;
	public UIHubTowerInfo HubTowerUI;
	public UIHubVehicleInfo HubVehicleUI;
	public UIHubAbilityInfo HubAbilityUI;
	public UIHubAboutInfo HubAboutUI;
	public UIHubWonGameInfo HubWonGameUI;
	public UIHubInfo HubHelpPanel;
	public UIHubInfo HubMoreGamesPanel;
	public GameObject HelpButtonObject;
	public GameObject MoreGamesButtonObject;

	// singleton
	static UIHub mInstance;
	
	// state
	private UIHubInfo mCurrentlyActivePanel;
	/// <summary>
	/// Holds the panel each forward move replaced; null entries stand for the main panel.
	/// </summary>
	private Stack<UIHubInfo> mPanelNavStack = new Stack<UIHubInfo>();
	
	/// <summary>
	/// Goes through the static instance, so it needs a UIHub to have run Awake first.
	/// </summary>
	public static UIHubInfo CurrentlyActivePanel
	{
		get { return mInstance.mCurrentlyActivePanel; }
	}
	
	void Awake()
	{
		// Each Awake overwrites mInstance, so the static methods drive the most recently awoken
		// hub.
		mInstance = this;
	}
	
	// Use this for initialization
	void Start()
	{
		// show win UI, if needed
		var progression = CGame.Instance.Player.ProgressionElement;
		// SawGameWinPanel is set and the profile saved straight away, so this check fails on later
		// hub starts.
		if (progression != null && progression.WonTheGame() && !progression.SawGameWinPanel)
		{
			ShowInfoUI(HubWonGameUI);
			progression.SawGameWinPanel = true;
			CGame.Instance.SaveProfile();
		}
		else
		{
			// With an empty stack this leaves no current panel and shows the main panel.
			ShowInfoUI(null);	
		}
	}

	// Update is called once per frame
	void Update()
	{
		// check for key releases
		if ((InputManager.ActiveDevice.AnyButton.WasPressed && InputManager.ActiveDevice.AnyButton.Handle.Equals("Button 1")) ||
			Input.GetKeyUp(KeyCode.Escape) ||
			Input.GetKeyUp(KeyCode.JoystickButton4) ||
			Input.GetKeyUp(KeyCode.Joystick1Button1) ||
			InputManager.ActiveDevice.Action2.WasReleased)
		{
			// Any of these inputs steps back one panel, or keeps the main panel when the stack is
			// empty.
			ShowInfoUI(null);
		}
	}
	
	public static void ShowInfoUI(MonoBehaviour infoComponent)
	{
		if (infoComponent == null)
		{
			// Pops the panel to return to. For example, main → Tower pushes null, and back pops
			// that null, so the main panel shows again.
			if (mInstance.mPanelNavStack.Count > 0) 
			{
				infoComponent = mInstance.mPanelNavStack.Pop();
			}
		}
		else
		{
			// Pushes the panel being replaced, null when leaving the main panel, so a later null
			// call can return to it.
			mInstance.mPanelNavStack.Push(mInstance.mCurrentlyActivePanel);
		}
		
		mInstance.mCurrentlyActivePanel = infoComponent as UIHubInfo;

		// Each SetActive compares against infoComponent, so at most one info panel stays active,
		// and null shows only the main panel.
		mInstance.MainPanelObject.SetActive(infoComponent == null);
		mInstance.HubControlUI.gameObject.SetActive				(infoComponent == mInstance.HubControlUI);
		mInstance.HubTowerUI.gameObject.SetActive				(infoComponent == mInstance.HubTowerUI);
		mInstance.HubVehicleUI.gameObject.SetActive				(infoComponent == mInstance.HubVehicleUI);
		mInstance.HubAbilityUI.gameObject.SetActive				(infoComponent == mInstance.HubAbilityUI);
		mInstance.HubAboutUI.gameObject.SetActive				(infoComponent == mInstance.HubAboutUI);
		mInstance.HubWonGameUI.gameObject.SetActive				(infoComponent == mInstance.HubWonGameUI);
		mInstance.HubHelpPanel.gameObject.SetActive				(infoComponent == mInstance.HubHelpPanel);
		mInstance.HubMoreGamesPanel.gameObject.SetActive		(infoComponent == mInstance.HubMoreGamesPanel);
	}
	
	/// <summary>
	/// Returns true when the command is handled and false for unknown commands. string.Compare is
	/// case-sensitive and returns 0 on equality.
	/// </summary>
	public bool HubSelectableActivated(string command)
	{
		if (string.Compare(command, "HubShowControlInfo") == 0)
		{
			ShowInfoUI(HubControlUI);
			return true;
		}	
		
		if (string.Compare(command, "HubShowVehicleInfo") == 0)
		{
			ShowInfoUI(HubVehicleUI);
			return true;
		}	
		
		if (string.Compare(command, "HubShowTowerInfo") == 0)
		{
			ShowInfoUI(HubTowerUI);
			return true;
		}

		if (string.Compare(command, "HubShowAbilityInfo") == 0)
		{
			ShowInfoUI(HubAbilityUI);
			return true;
		}

		if (string.Compare(command, "HubShowAboutInfo") == 0)
		{
			ShowInfoUI(HubAboutUI);
			return true;
		}

		// This pops the stack like a back press, so from a nested panel it returns to the previous
		// panel, not always to main.
		if (string.Compare(command, "HubShowMainMenu") == 0)
		{
			ShowInfoUI(null);
			return true;
		}

		if (string.Compare(command, "HubShowHelpPanel") == 0)
		{
			ShowInfoUI(HubHelpPanel);
			return true;
		}

		// The more-games command is consumed without switching panels.
		if (string.Compare(command, "HubShowMoreGamesPanel") == 0)
		{
			return true;
		}

		if (string.Compare(command, "HubQuitGame") == 0)
		{
			QuitGame();
			return true;
		}

		return false;
	}

	private void QuitGame()
	{
		// Application.Quit has no effect inside the Unity editor.
		Application.Quit();
	}
}
