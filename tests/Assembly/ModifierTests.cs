using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Rhino.Geometry;
using Xunit;

namespace BradeNor.Tests
{
    public class ModifierTests
    {
        static void Solid(Brep b, double volume)
        {
            Assert.True(b.IsSolid);
            Assert.Equal(volume, b.GetVolume(), 6);
        }
        static void Box(Brep b, double x0, double y0, double z0, double x1, double y1, double z1)
        {
            var bb = b.GetBoundingBox(true);
            Assert.True(bb.Min.DistanceTo(new Point3d(x0, y0, z0)) < 1e-6 && bb.Max.DistanceTo(new Point3d(x1, y1, z1)) < 1e-6, $"{bb.Min} {bb.Max}");
        }

        [Fact]
        public void ProfileSolids()
        {
            var box = GeometryUtility.Create_Box(new Point3d(0, 0, 0), new Point3d(100, 0, 0), 10, 5, Plane.WorldXY, BaseLineLocation.Center);
            Solid(box, 5000);
            Box(box, 0, -5, 0, 100, 5, 5);
            // U: 20 + 100 + 20 long, 5 thick about its centre line, 10 deep
            var u = GeometryUtility.Create_U(20, 20, 100, 5, 10, Plane.WorldXY, BaseLineLocation.Center, 0.01);
            Solid(u, 140 * 5 * 10);
            Box(u, -52.5, -2.5, 0, 52.5, 20, 10);
            // L: legs 30 (y) and 40 (x), walls 5 inside the corner
            Solid(GeometryUtility.Create_L(30, 40, 5, 10, Plane.WorldXY, BaseLineLocation.In, 0.01), (30 * 5 + 40 * 5 - 25) * 10);
            var l2 = GeometryUtility.Create_L(30, 40, 4, 6, 10, Plane.WorldXY, BaseLineLocation.Out, 0.01);
            Solid(l2, (36 * 4 + 40 * 6) * 10);
            Box(l2, -4, -6, 0, 40, 30, 10);
            // T: stem 4 wide, head 50 x 6, 30 tall, placed on a plane lifted by 7
            var t = GeometryUtility.Create_T(30, 50, 4, 6, 10, new Plane(new Point3d(0, 0, 7), Vector3d.ZAxis));
            Solid(t, (50 * 6 + 4 * 24) * 10);
            Box(t, -25, 0, 7, 25, 30, 17);
        }

        [Fact]
        public void ProfileSolidOfNoDepth()
        {
            // a T of depth 0 makes no extrusion: null
            Assert.Null(GeometryUtility.Create_T(30, 50, 4, 6, 0, Plane.WorldXY));
        }

        [Fact]
        public void Grooves()
        {
            var msg = new Messenger();
            var d = DisassembleTests.Build(Models.L, DisassembleTests.Butt(), new CoarseNode(0, 0, 0, true, 0), ref msg);
            var part = d.Parts[0];
            // part 0's open edge at y=100, its top face z=0: 6 wide, 5 deep, 10 short at both ends
            var joint = part.Joints.Values.Single(j => j.PartCount == 1 && j.EdgeCurve.PointAtStart.Y == 100);
            var top = Assert.Single(new AddGroove(6, 5, 0, 0, 10, 10, 0).ConstructGeometry(part, joint));
            Solid(top, 6 * 5 * 80);
            Box(top, 10, 97, -5, 90, 103, 0);
            // on the bottom face (z=-18), shifted 3 across towards the inside of the part
            var bottom = Assert.Single(new AddGroove(6, 5, 3, 3, 0, 0, 1).Create().ConstructGeometry(part, joint));
            Solid(bottom, 6 * 5 * 100);
            Box(bottom, 0, 94, -18, 100, 100, -13);

            // Part.AddGroove puts the groove among the part's voids, which GetBrep subtracts (the Rhino stand-in's
            // boolean difference is plain, so the solid's volume does not show it)
            var voids = (List<Brep>)typeof(Part).GetField("Voids", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(part);
            part.AddGroove(joint.EdgeIndex, 6, 5, 0, 0, msg);
            Solid(Assert.Single(voids), 6 * 5 * 100);
            Assert.Empty(msg);
            d.DisAssemble();
            Assert.True(DisassembleTests.Solid(part, ref msg).IsSolid);
            Assert.Empty(msg);
            // an edge of the other part
            int other = d.Parts[1].Joints.Keys.First(k => !part.Joints.ContainsKey(k));
            part.AddGroove(other, 6, 5, 0, 0, msg);
            Assert.Equal(($"The given edge {other} does not exist in part 0", WarningLevel.Error), (msg.Single().Text, msg.Single().WarningLevel));
            Assert.Single(voids);
        }
    }
}
