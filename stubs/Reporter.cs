// Stand-in for the outside log-viewer asset "Reporter": keeps the latest log lines and draws them
// as GUI labels when the game calls OnGUIDraw.
using System.Collections.Generic;
using UnityEngine;

public class Reporter : MonoBehaviour
{
	const int MaxLines = 20, RowHeight = 20;
	readonly Queue<string> lines = new Queue<string>();

	void Awake()
	{
		Application.logMessageReceived += OnLog;
	}

	void OnLog(string condition, string stackTrace, LogType type)
	{
		if (!this)
		{
			Application.logMessageReceived -= OnLog;
			return;
		}
		lines.Enqueue(type == LogType.Exception ? "[Exception] " + condition : condition);
		while (lines.Count > MaxLines) lines.Dequeue();
	}

	// Latest line at the bottom of the screen, older lines above it.
	public void OnGUIDraw()
	{
		GUIStyle style = new GUIStyle();
		style.alignment = TextAnchor.UpperLeft;
		style.fontSize = 14;
		style.normal.textColor = new Color(1, 1, 1);
		int row = lines.Count;
		foreach (string line in lines)
			GUI.Label(new Rect(0, Screen.height - RowHeight * row--, Screen.width, RowHeight), line, style);
	}
}
