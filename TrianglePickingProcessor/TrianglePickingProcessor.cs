using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;

namespace TrianglePickingProcessor
{
	/// <summary>
	/// Processes a model as the ModelProcessor does, and stores in its Tag what the game's
	/// picking (RayIntersectsModel) reads: "Vertices", the three corners of every triangle
	/// in the model's own space, and "BoundingSphere", the sphere around them.
	/// </summary>
	[ContentProcessor(DisplayName = "Triangle Picking Processor")]
	public class TrianglePickingProcessor : ModelProcessor
	{
		public override ModelContent Process(NodeContent input, ContentProcessorContext context)
		{
			ModelContent model = base.Process(input, context);

			List<Vector3> vertices = new List<Vector3>();
			FindVertices(input, vertices);

			Dictionary<string, object> tag = new Dictionary<string, object>();
			tag.Add("Vertices", vertices.ToArray());
			tag.Add("BoundingSphere", BoundingSphere.CreateFromPoints(vertices));
			model.Tag = tag;

			return model;
		}

		// adds the corners of every triangle of every mesh under the node
		private static void FindVertices(NodeContent node, List<Vector3> vertices)
		{
			MeshContent mesh = node as MeshContent;
			if (mesh != null)
			{
				Matrix absoluteTransform = mesh.AbsoluteTransform;
				foreach (GeometryContent geometry in mesh.Geometry)
				{
					foreach (int index in geometry.Indices)
						vertices.Add(Vector3.Transform(geometry.Vertices.Positions[index], absoluteTransform));
				}
			}

			foreach (NodeContent child in node.Children)
				FindVertices(child, vertices);
		}
	}
}
