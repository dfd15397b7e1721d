/*
 * Gives every overview grid square cells sized from one width that the first grid to start
 * computes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CalleRio
{
	public class OverviewGrid : MonoBehaviour
	{
		public static float CellSize { get; private set; }

		// Use this for initialization
		void Start()
		{
			var grid = GetComponent<GridLayoutGroup>();

			if(Mathf.Approximately(CellSize, 0)) // Just do the calculation once
			{
				var parent = GetComponentInParent<OverviewGameSection>();
				var parentBounds = parent.transform.parent.GetComponent<RectTransform>().rect;
				// Counts the columns that fit at the prefab cell width, then shares 80% of the
				// list width, minus the gaps, among them. Example: width 1000, cell 300 and
				// spacing 20 give 3 columns, 800 - 40 = 760, and cells of about 253.3.
				var space = (int)Mathf.Floor(parentBounds.width / grid.cellSize.x);
				
				var space2 = (space - 1) * grid.spacing.x;
				var actualSpace = parentBounds.width * 0.8f - space2;
				CellSize = actualSpace / space;
			}

			grid.cellSize = new Vector2(CellSize, CellSize);
		}
	}
}
