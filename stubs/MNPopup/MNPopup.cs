// Stand-in for the native pop-up plug-in (MNPopup): Show writes the title, the message and the buttons; no dialog is drawn.
using System.Collections.Generic;
using UnityEngine;

public class MNPopup
{
	public delegate void MNPopupAction();

	private readonly string title;
	private readonly string message;
	private readonly List<string> actions = new List<string>();

	public MNPopup(string title, string message)
	{
		this.title = title;
		this.message = message;
	}

	public void AddAction(string title, MNPopupAction action)
	{
		actions.Add(title);
	}

	public void Show()
	{
		Debug.Log("MNPopup " + title + ": " + message + " [" + string.Join("] [", actions) + "]");
	}
}
