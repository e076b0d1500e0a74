/*
 * Represents the directions inside a region bounded by two planes with normals Normal1 and
 * Normal2, which meet along the unit Edge. Intersect cuts the region by one more normal. The
 * result is the region unchanged, a narrower region, a half-plane, a two-way line along Edge, or a
 * Fitting3dSpace of three wedge faces. Add chains such cuts to intersect two regions or to apply a
 * FittingHalfSpace3d.
 */
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace BradeNor.Simulation
{
    public class Fitting3dCornerSpace : IFittingSpace
    {
        public Vector3d Normal1 { get; private set; }
        public Vector3d Normal2 { get; private set; }
        public Vector3d Edge { get; private set; }
        /// <summary>
        /// Parallel or opposite normals are rejected because Edge needs a non-zero cross product
        /// before it is unitized.
        /// </summary>
        public Fitting3dCornerSpace(Vector3d normal1, Vector3d normal2)
        {
            if (normal1.IsParallelTo(normal2, Tolerance) != 0)
            {
                throw new Exception("Vectors are colinear!");
            }
            Normal1 = normal1;
            Normal2 = normal2;
            var edge = Vector3d.CrossProduct(Normal1, Normal2);
            edge.Unitize();
            Edge = edge;
        }

        protected Fitting3dCornerSpace(Fitting3dCornerSpace toCopy)
        {
            Normal1 = toCopy.Normal1;
            Normal2 = toCopy.Normal2;
            Edge = toCopy.Edge;
        }

        public override Vector3d Direction
        {
            get
            {
                var v = Normal1 + Normal2;
                v.Unitize();
                return v;
            }
        }

        public override int Dimension
        {
            get
            {
                return 7;
            }
        }

        public override IFittingSpace Add(IFittingSpace space)
        {
            if (space.Dimension < Dimension)
            {
                return space.Add(this);
            }
            else
            {
                IFittingSpace intersect;
                // Two regions are combined by cutting with the other region's normals one at a
                // time; once the first cut changes the shape, the second normal is applied as a
                // FittingHalfSpace3d through that shape's own Add.
                if (space is Fitting3dCornerSpace corner)
                {
                    intersect = Intersect(corner.Normal1);
                    if (intersect is Fitting3dCornerSpace _3intersectCorner)
                    {
                        return _3intersectCorner.Intersect(corner.Normal2);
                    }
                    else
                    {
                        return intersect.Add(new FittingHalfSpace3d(corner.Normal2));
                    }
                }
                else if (space is FittingHalfSpace3d half)
                {
                    return Intersect(half.Normal);
                }

                return CreateInstance();
            }
        }

        public override bool Contains(Vector3d vector)
        {
            return IsOnSameSide(Normal1, vector) && IsOnSameSide(Normal2, vector);
        }

        public override IFittingSpace CreateInstance()
        {
            return new Fitting3dCornerSpace(this);
        }

        public IFittingSpace Intersect(Vector3d normal)
        {
            int parallel1 = normal.IsParallelTo(Normal1, Tolerance);
            int parallel2 = normal.IsParallelTo(Normal2, Tolerance);

            // A normal that matches a bounding normal adds no new limit.
            if (parallel1 == 1 || parallel2 == 1)
            {
                return CreateInstance();
            }
            // An opposite normal leaves only that bounding plane, returned as a FittingHalf2dSpace
            // built from that normal, Edge and the other normal.
            if (parallel1 == -1)
            {
                return new FittingHalf2dSpace(Normal1, Edge, Normal2);
            }
            if (parallel2 == -1)
            {
                return new FittingHalf2dSpace(Normal2, Edge, Normal1);
            }

            // A normal perpendicular to Edge contains the edge line, so the cut keeps the region,
            // replaces one bounding normal, or leaves only the two-way line along Edge, depending
            // on its sides relative to the dual vectors.
            if (normal.IsPerpendicularTo(Edge, Tolerance))
            {
                GetDualVectors(out Vector3d dual1, out Vector3d dual2);
                bool onSideBigger = IsOnSameSide(normal, dual1);
                bool onSideLess = IsOnSameSide(normal, dual2);

                if (onSideBigger)
                {
                    if (onSideLess)
                    {
                        return CreateInstance();
                    }
                    else
                    {
                        return new Fitting3dCornerSpace(Normal1, normal);
                    }
                }
                else
                {
                    if (onSideLess)
                    {
                        return new Fitting3dCornerSpace(normal, Normal2);
                    }
                    else
                    {
                        return new Fitting1DBidirectionalSpace(Edge);
                    }
                }
            }
            else
            {
                // Otherwise the new plane crosses the edge: edge is turned toward the new normal,
                // each side is the line where the new plane meets a bounding plane, turned toward
                // the other normal, and the face on the new plane becomes OverlapFace.
                var edge = IsOnSameSide(normal, Edge) ? Edge : -Edge;
                var side1 = Vector3d.CrossProduct(Normal1, normal);
                side1.Unitize();
                side1 = IsOnSameSide(side1, Normal2) ? side1 : -side1;

                var side2 = Vector3d.CrossProduct(Normal2, normal);
                side2.Unitize();
                side2 = IsOnSameSide(side2, Normal1) ? side2 : -side2;
                //Corner Cube;
                var face1 = Fitting2DCornerSpace.Build(edge, side1, Normal1);
                var face2 = Fitting2DCornerSpace.Build(edge, side2, Normal2);
                var face3 = Fitting2DCornerSpace.Build(side1, side2, normal);

                return new Fitting3dSpace(new List<Fitting2DCornerSpace> { face1, face2, face3 }) { OverlapFace = face3 };
            }
        }

        /// <summary>
        /// Rotates each normal a quarter turn about Edge in opposite senses; with Normal1 = X and
        /// Normal2 = Y, Edge is Z, so vec1 becomes Y and vec2 becomes X.
        /// </summary>
        public void GetDualVectors(out Vector3d vec1, out Vector3d vec2)
        {
            vec1 = new Vector3d(Normal1);
            vec2 = new Vector3d(Normal2);

            vec1.Rotate(RhinoMath.ToRadians(90), Edge);
            vec2.Rotate(RhinoMath.ToRadians(-90), Edge);
        }
    }
}
