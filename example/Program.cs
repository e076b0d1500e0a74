// Does Grasshopper's part: builds an L of two 100 x 100 quads at 90 degrees, gives the component
// a Shell 18 thick, a butt joint and a coarse node, runs it and prints the parts and the messages.
using System;
using System.Collections.Generic;
using BradeNor;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;

var mesh = new Mesh();
mesh.Vertices.AddVertices(new[] { new Point3d(0, 0, 0), new Point3d(100, 0, 0), new Point3d(100, 100, 0),
    new Point3d(0, 100, 0), new Point3d(100, 0, 100), new Point3d(0, 0, 100) });
mesh.Faces.AddFaces(new[] { new MeshFace(0, 1, 2, 3), new MeshFace(1, 0, 5, 4) });

var component = new BradeNorComponent();
var outputs = component.Solve(new Dictionary<string, object>
{
    [ParameterName.Mesh] = mesh,
    [ParameterName.Shell] = new Shell(-1, 18, BasePlaneLocation.Top, null, new Vector3d(0, 0, 1)),
    [ParameterName.Joint] = new Butt_Joint(-1, 0, 0, 0, false, RhinoDoc.ActiveDoc.ModelAngleToleranceRadians),
    [ParameterName.Node] = new CoarseNode(-1, 0, 0, false, 0),
});

var i = 0;
if (outputs.TryGetValue(ParameterName.SolidPart, out var parts))
    foreach (Brep b in parts)
        Console.WriteLine($"part {i++}: volume {b.GetVolume():F1}, solid {b.IsSolid}");
Console.WriteLine($"{i} parts");
foreach (var level in new[] { GH_RuntimeMessageLevel.Warning, GH_RuntimeMessageLevel.Error })
    foreach (var m in component.RuntimeMessages(level))
        Console.WriteLine($"{level}: {m}");
