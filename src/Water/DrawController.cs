using System.Collections.Generic;
using Albeza;
using Five;
using UnityEngine;

namespace Water
{
	/// <summary>
	/// The player's lines, drawn with the pointer, and the level's hint line.
	/// </summary>
	public class DrawController : SceneSingleton<DrawController>
	{
		private readonly List<List<Vector3>> lines = new List<List<Vector3>>();
		private List<Vector3> line;
		private Vector2[] hintLine;

		public bool IsHintShown
		{
			get { return hintLine != null; }
		}

		/// <summary>
		/// Press, drag and release draws a line while input is on and the level is not yet
		/// simulated; releasing a line of two or more points starts the simulation.
		/// </summary>
		private void Update()
		{
			if (!AlbezaController.Instance.IsInputEnabled || LevelController.Instance.IsSimulated)
				return;

			if (Input.GetMouseButton(0))
			{
				if (line == null)
				{
					line = new List<Vector3>();
					lines.Add(line);
				}
				if (line.Count == 0 || line[line.Count - 1] != Input.mousePosition)
					line.Add(Input.mousePosition);
			}
			else if (Input.GetMouseButtonUp(0) && line != null)
			{
				var points = line.Count;
				line = null;
				if (points >= 2)
					LevelController.Instance.StartSimulation();
			}
		}

		public void Hint()
		{
			hintLine = LevelController.Instance.Metadata.hint;
		}

		public void ClearHints()
		{
			hintLine = null;
		}

		public void ClearLines()
		{
			lines.Clear();
			line = null;
		}
	}
}
