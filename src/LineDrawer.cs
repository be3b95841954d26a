/*
 * Gathers line segments from static calls and draws them after the camera renders, using
 * immediate-mode GL, skipping each line whose layer the rendering camera culls.
 */
using UnityEngine;
using System.Collections.Generic;

namespace SOLRETOR {
public class LineDrawer : MonoBehaviour
{
	public Material material;

	struct Line
	{
		public Vector3 start;
		public Vector3 end;
		public Color color;
		public int layer;
	}
	/// <summary>
	/// Shared by all instances and cleared by the first DrawThisFrame call of a new frame, so lines
	/// keep drawing until another call arrives.
	/// </summary>
	static List<Line> lines = new List<Line>();
	static int lastFrameCount;

	public static void DrawThisFrame(Vector3 start, Vector3 end, Color color, int layer)
	{
		if (lastFrameCount != Time.frameCount) {
			lines.Clear ();
			lastFrameCount = Time.frameCount;
		}
		lines.Add(new Line()
			{
				start = start, end = end, color = color, layer = layer
			});
	}

	void Update() {
	}

	void OnPostRender() {
		if (!this.enabled || material == null || lines == null) {
			return;
		}

		var cullingMask = Camera.current.cullingMask;
		GL.PushMatrix();
		material.SetPass(0);
		GL.Begin(GL.LINES);
		for (int i = 0; i < lines.Count; ++i) {
			Line line = lines[i];
			// Layer 8 draws only if bit 256 is set in the camera's culling mask.
			if ((cullingMask & (1 << line.layer)) != 0) {
				GL.Color(line.color);
				GL.Vertex(line.start);
				GL.Vertex(line.end);
			}
		}
		GL.End();
		GL.PopMatrix();
	}
}
}
