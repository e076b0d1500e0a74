/*
 * A mitered joint type that keeps a factor beside the base joint settings and clones itself per
 * edge. It builds its cross-section map at key 0, using a manifold map for dual joints and a
 * factor-based joint map otherwise.
 */
using System.Linq;

namespace BradeNor
{
	/// <summary>
	/// Mitered Joint 
	/// </summary>
	public class Mitered_Joint : SimpleJoint
	{
		readonly double _factor;
		public Mitered_Joint(int edgeIndex, int config, double gap, bool joinCoplanarParts, double factor)
			: base(edgeIndex, config, gap, 0, joinCoplanarParts, 0)
		{
			_factor = factor;
		}

		/// <summary>
		/// Copies this joint's settings onto another edge.
		/// </summary>
		public override Joint Create(int edgeIndex)
		{
			return new Mitered_Joint(edgeIndex, Config, Gap, JoinCoplanarParts, _factor);
		}

		internal override void GenerateCrossSection(ref Messenger messenger)
		{

			if(JointType == JointType.Dual)
			{
				CrossSectionMaps.Add(0, CrossSectionFactory.CreateMiteredManifoldMap(ref messenger, Parts.Values.ToArray(), this, JoinCoplanarParts, Gap, Rhino.RhinoDoc.ActiveDoc.ModelAngleToleranceRadians));

			}
			else
			{
				CrossSectionMaps.Add(0, CrossSectionFactory.CreateMiteredJointMap(ref messenger, Parts.Values.ToArray(), this, Config, JoinCoplanarParts, Gap, _factor));
			}
			
		}

		public override Simulation.IFittingSpace GetFittingSpace(int movingpart, int fixedPart)
		{
			return base.GetFittingSpace(movingpart, fixedPart);
		}

		/// <summary>
		/// Engaged when the fixed Brep's first face normal at (0,0) points along the moving part's
		/// path axis.
		/// </summary>
		internal override bool IsBrepEngaged(Rhino.Geometry.Brep fixedBrep, int fixedIndex, int movingIndex)
		{
			var axisVector = ((CrossSectionPath)GetCrossSectionMap(JointEnd.Start).GetPathByKey(movingIndex)).Axis;
			var dot = fixedBrep.Faces[0].NormalAt(0, 0) * axisVector;
			return dot > 0;
		}
	}
}
