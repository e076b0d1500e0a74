using System;
using System.Linq;
using Rhino.Geometry;

namespace BradeNor.Tests
{
    /// <summary>
    /// Shared test meshes of 100 x 100 quads, built with the Rhino stand-in's Mesh API. Only the
    /// vertices a model uses are added, in first-use order.
    /// </summary>
    public static class Models
    {
        // 0-3 the square (0,0,0)-(100,100,0); 4-7 above 0-3; 8,9 at x=200; 10,11 at y=-100; 12,13 below 0,1
        static readonly Point3d[] P = { new(0, 0, 0), new(100, 0, 0), new(100, 100, 0), new(0, 100, 0), new(0, 0, 100), new(100, 0, 100),
            new(100, 100, 100), new(0, 100, 100), new(200, 0, 0), new(200, 100, 0), new(0, -100, 0), new(100, -100, 0), new(0, 0, -100), new(100, 0, -100) };

        static readonly int[] Sq = { 0, 1, 2, 3 }, Up = { 1, 0, 4, 5 };

        /// <summary>Quads by index into P; unwelded gives every face its own four vertices.</summary>
        public static Mesh Make(bool welded, params int[][] faces)
        {
            var m = new Mesh();
            var used = welded ? faces.SelectMany(f => f).Distinct().ToList() : faces.SelectMany(f => f).ToList();
            m.Vertices.AddVertices(used.Select(i => P[i]));
            int k = 0;
            foreach (var f in faces)
            {
                var ix = f.Select(i => welded ? used.IndexOf(i) : k++).ToArray();
                m.Faces.AddFace(new MeshFace(ix[0], ix[1], ix[2], ix[3]));
            }
            return m;
        }

        /// <summary>Two quads at 90 degrees sharing the edge v0-v1 (run opposite ways): vertices as jobs.md M1a.</summary>
        public static Mesh L => Make(true, Sq, Up);
        /// <summary>Two quads in z=0 sharing the edge (100,0,0)-(100,100,0); 6 vertices.</summary>
        public static Mesh Coplanar => Make(true, Sq, new[] { 1, 8, 9, 2 });
        /// <summary>The same two quads with 8 vertices.</summary>
        public static Mesh CoplanarUnwelded => Make(false, Sq, new[] { 1, 8, 9, 2 });
        /// <summary>Cube 0..100 without its top, normals outward: bottom, front, right, back, left.</summary>
        public static Mesh OpenBox => Make(true, new[] { 0, 3, 2, 1 }, new[] { 0, 1, 5, 4 }, new[] { 1, 2, 6, 5 }, new[] { 2, 3, 7, 6 }, new[] { 3, 0, 4, 7 });
        /// <summary>The box's bottom, front and left quads around (0,0,0).</summary>
        public static Mesh Corner => Make(true, new[] { 0, 3, 2, 1 }, new[] { 0, 1, 5, 4 }, new[] { 3, 0, 4, 7 });
        /// <summary>Three quads on the edge (0,0,0)-(100,0,0): the L plus a quad in z=0 at y&lt;0.</summary>
        public static Mesh T => Make(true, Sq, Up, new[] { 1, 0, 10, 11 });
        /// <summary>Four quads on the edge (0,0,0)-(100,0,0): the T plus a quad below.</summary>
        public static Mesh Plus => Make(true, Sq, Up, new[] { 1, 0, 10, 11 }, new[] { 0, 1, 13, 12 });
        /// <summary>Square pyramid without base: four triangles meeting at the apex (0,0,60), vertex 0; base corners 100 out on the axes.</summary>
        public static Mesh Pyramid
        {
            get
            {
                var m = new Mesh();
                m.Vertices.AddVertices(new[] { new Point3d(0, 0, 60), P[1], new(0, 100, 0), new(-100, 0, 0), P[10] });
                for (int i = 0; i < 4; i++) m.Faces.AddFace(new MeshFace(0, 1 + i, 1 + (i + 1) % 4));
                return m;
            }
        }

        /// <summary>Triangles from the apex, vertex 0, to each base point and the next, wrapping round like Pyramid.</summary>
        public static Mesh Fan(Point3d apex, params Point3d[] b)
        {
            var m = new Mesh();
            m.Vertices.AddVertices(new[] { apex }.Concat(b));
            for (int i = 0; i < b.Length; i++) m.Faces.AddFace(new MeshFace(0, 1 + i, 1 + (i + 1) % b.Length));
            return m;
        }

        /// <summary>Apex (0,0,45) over the rhombus (120,0,0), (0,80,0), (-120,0,0), (0,-80,0): parts 0 and 2 clash.</summary>
        public static Mesh Pyr4 => Fan(new(0, 0, 45), new(120, 0, 0), new(0, 80, 0), new(-120, 0, 0), new(0, -80, 0));
        /// <summary>Apex (0,0,50) over a regular pentagon of radius 90 in z=0, first corner on +x.</summary>
        public static Mesh Pyr5 => Fan(new(0, 0, 50), Enumerable.Range(0, 5).Select(i => new Point3d(90 * Math.Cos(0.4 * Math.PI * i), 90 * Math.Sin(0.4 * Math.PI * i), 0)).ToArray());

        /// <summary>
        /// new Disassemble with 18 mm Top shells unless given; one Shell, Joint and Node per key, each
        /// made from the prototype for that key with Create(key), or the shell given per key.
        /// </summary>
        public static Disassemble Build(PolygonMesh pm, Func<int, Joint> joint, Func<int, Node> node, ref Messenger msg, Shell shell = null, Func<int, Shell> shells = null)
        {
            shell ??= new Shell(0, 18, BasePlaneLocation.Top, null, Vector3d.ZAxis);
            return new Disassemble(pm, pm.Polygons.Keys.ToDictionary(k => k, shells ?? shell.Create), pm.Edges.ToDictionary(e => e.Key, e => joint(e.Key).Create(e.Key)),
                pm.Nodes.ToDictionary(n => n.Key, n => node(n.Key).Create(n.Key)), ref msg);
        }
    }
}
