/*
 * Each test runs the component's Solve on the L mesh with a fixed shell, node and the chosen
 * joint, then reads the solid parts it outputs. A butt joint should yield two solids with known
 * volumes and no errors, while an open joint on a closed edge should yield no parts and an error
 * message.
 */
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using Xunit;

namespace BradeNor.Tests
{
    public class ComponentTests
    {
        static (BradeNorComponent, IList<Brep>) Run(Joint joint)
        {
            var component = new BradeNorComponent();
            var outputs = component.Solve(new Dictionary<string, object>
            {
                [ParameterName.Mesh] = Models.L,
                [ParameterName.Shell] = new Shell(-1, 18, BasePlaneLocation.Top, null, Vector3d.ZAxis),
                [ParameterName.Joint] = joint,
                [ParameterName.Node] = new CoarseNode(-1, 0, 0, false, 0),
            });
            // A missing solid-part output becomes an empty list, so the open-joint test can assert
            // emptiness instead of failing on a lookup.
            return (component, outputs.TryGetValue(ParameterName.SolidPart, out var parts) ? parts.Cast<Brep>().ToList() : new List<Brep>());
        }

        [Fact]
        public void ComponentMakesTwoSolidsFromTheL()
        {
            var (component, parts) = Run(new Butt_Joint(-1, 0, 0, 0, false, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians));
            Assert.Equal(2, parts.Count);
            Assert.All(parts, b => Assert.True(b.IsSolid));
            // Volumes are rounded to three decimals and sorted, so the check ignores output order
            // and tiny numeric noise.
            Assert.Equal(new[] { 180000.0, 212400.0 }, parts.Select(b => System.Math.Round(b.GetVolume(), 3)).OrderBy(v => v));
            Assert.Empty(component.RuntimeMessages(GH_RuntimeMessageLevel.Error));
        }

        [Fact]
        public void OpenJointOnClosedEdgeBecomesAnErrorMessage()
        {
            var (component, parts) = Run(new Open_Joint(-1, 0, Plane.Unset, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians));
            Assert.Empty(parts);
            Assert.Contains(component.RuntimeMessages(GH_RuntimeMessageLevel.Error), m => m.Contains("The open joint is assigned to a closed edge"));
        }
    }
}
