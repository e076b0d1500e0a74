/*
 * Represents the directions inside a planar wedge bounded by two unit edge vectors, with Normal
 * fixing which way the wedge opens. Add intersects the wedge with another fitting space and
 * returns the remaining wedge, a single direction or an empty space. It turns half-planes into
 * wedges, cuts by plane normals through Intersect, and hands lower-ranked spaces the call. Build
 * and the protected constructor create wedges with a chosen normal and skip the unit-length
 * checks.
 */
using Rhino.Geometry;
using System;

namespace BradeNor.Simulation
{
    public class Fitting2DCornerSpace : IFittingSpace
    {
        public Vector3d Normal { get; private set; }
        public Vector3d Vector1 { get; set; }
        public Vector3d Vector2 { get; set; }

        public Fitting2DCornerSpace(Vector3d vector1, Vector3d vector2)
        {
            if (!vector1.IsUnitVector || !vector2.IsUnitVector)
            {
                throw new Exception("both vectors must be unit length");
            }
            if (vector1.IsParallelTo(vector2, Tolerance) != 0)
            {
                throw new Exception("Vectors are colinear!");
            }
            Vector1 = vector1;
            Vector2 = vector2;
            // Normal is vector1 × vector2 at its raw length, so the order of the edges sets which
            // way it faces: X then Y gives +Z.
            Normal = Vector3d.CrossProduct(vector1, vector2);
        }

        protected Fitting2DCornerSpace(Vector3d vector1, Vector3d vector2, Vector3d normal)
        {
            Vector1 = vector1;
            Vector2 = vector2;
            Normal = normal;
        }


        public Fitting2DCornerSpace(Fitting2DCornerSpace space)
        {
            Vector1 = space.Vector1;
            Vector2 = space.Vector2;
            Normal = space.Normal;
        }

        /// <summary>
        /// Treats a half-plane as a wedge whose edges are the plane's Y axis and its opposite,
        /// keeping the plane normal as it is.
        /// </summary>
        public Fitting2DCornerSpace(FittingHalf2dSpace half2dSpace)
        {
            Vector1 = -half2dSpace.Plane.YAxis;
            Vector2 = half2dSpace.Plane.YAxis;
            Normal = half2dSpace.Plane.Normal;
        }

        /// <summary>
        /// Swaps the edges when their cross product fails IsOnSameSide against the normal, so that
        /// the stored order matches the given normal; for example, Y × X = -Z against a +Z normal.
        /// </summary>
        public static Fitting2DCornerSpace Build(Vector3d vector1, Vector3d vector2, Vector3d normal)
        {
            if (!IsOnSameSide(Vector3d.CrossProduct(vector1, vector2), normal))
            {
                return new Fitting2DCornerSpace(vector2, vector1, normal);
            }
            else
            {
                return new Fitting2DCornerSpace(vector1, vector2, normal);
            }
        }

        /// <summary>
        /// Bisects the two edges; for X and Y this gives about (0.707, 0.707, 0).
        /// </summary>
        public override Vector3d Direction
        {
            get
            {
                var v = Vector1 + Vector2;
                v.Unitize();
                return v;
            }
        }

        public override int Dimension
        {
            get
            {
                return 3;
            }
        }

        public override IFittingSpace Add(IFittingSpace space)
        {
            // Any lower-ranked space handles the pair itself, so past this point the other space
            // ranks 3 or higher.
            if (space.Dimension < Dimension)
            {
                return space.Add(this);
            }
            bool detectVector1 = space.Contains(Vector1);
            bool detectVector2 = space.Contains(Vector2);
            // If the other space already holds both edges, the whole wedge survives unchanged.
            if (detectVector2 && detectVector1)
            {
                return CreateInstance();
            }

            if (space is Fitting2DCornerSpace corner)
            {
                int parallel = Normal.IsParallelTo(corner.Normal, Tolerance);
                // For coplanar wedges, the own edge that the other wedge contains is paired with
                // one of the other wedge's edges, chosen by whether the normals agree or oppose;
                // matching edges collapse to a single direction.
                if (parallel != 0)//Normales are parallel
                {
                    if (detectVector1)
                    {
                        if (parallel == 1)
                        {
                            if (IsParallel(Vector1, corner.Vector2))
                            {
                                return new Fitting1DSpace(Vector1);
                            }
                            return new Fitting2DCornerSpace(Vector1, corner.Vector2, Normal);
                        }
                        else
                        {
                            if (IsParallel(Vector1, corner.Vector1))
                            {
                                return new Fitting1DSpace(Vector1);
                            }
                            return new Fitting2DCornerSpace(Vector1, corner.Vector1, Normal);
                        }
                    }
                    if (detectVector2)
                    {
                        if (parallel == 1)
                        {
                            if (IsParallel(Vector2, corner.Vector1))
                            {
                                return new Fitting1DSpace(Vector2);
                            }
                            return new Fitting2DCornerSpace(corner.Vector1, Vector2, Normal);
                        }
                        else
                        {
                            if (IsParallel(Vector2, corner.Vector2))
                            {
                                return new Fitting1DSpace(Vector2);
                            }
                            return new Fitting2DCornerSpace(corner.Vector2, Vector2, Normal);
                        }
                    }

                    // When neither own edge lies in the other wedge, the other wedge survives only
                    // if it sits wholly inside this one.
                    if (Contains(corner.Vector1) && Contains(corner.Vector2))
                    {
                        //Simple inclusion corners
                        return corner.CreateInstance();
                    }
                    return new FittingNullSpace();
                }

                //Normals are not parallel
                var intersect = Vector3d.CrossProduct(Normal, corner.Normal);
                // Wedges in different planes can share only the line where their planes meet, so
                // each orientation of that line is tried against both wedges.
                intersect.Unitize();

                if (Contains(intersect) && corner.Contains(intersect))
                {
                    return new Fitting1DSpace(intersect);
                }
                if (Contains(-intersect) && corner.Contains(-intersect))
                {
                    return new Fitting1DSpace(-intersect);
                }
                return new FittingNullSpace();
            }

            if (space is FittingHalf2dSpace half2dSpace)
            {
                // A half-plane is recast as a wedge and the call repeats with it.
                var asCorner = new Fitting2DCornerSpace(half2dSpace);
                return Add(asCorner);
            }

            if (space is FittingPlanarSpace plane)
            {
                // A plane keeps only the part of the wedge that Intersect finds from the plane's
                // normal.
                return Intersect(plane.Plane.Normal);
            }
            if (space is Fitting3dSpace _3dSpace)
            {
                // The 3D space is first intersected with this wedge's normal; when the result is
                // still a Fitting3dSpace, its OverlapFace is added instead of the whole space.
                var intersect = _3dSpace.Intersect(Normal);
                if (intersect is Fitting3dSpace _3Space)
                {
                    return Add(_3Space.OverlapFace);
                }
                else
                {
                    return Add(intersect);
                }

            }

            if (space is Fitting3dCornerSpace _3dCornerSpace)
            {
                var intersect = _3dCornerSpace.Intersect(Normal);
                // Both own edges cannot be contained at this point, so the detected edge is paired
                // with the corner's Edge, flipped when this wedge does not hold it, and Build
                // orients the pair to Normal.
                if (intersect is Fitting3dCornerSpace)
                {
                    if (!detectVector1)
                    {
                        if (!detectVector2)
                        {
                            return new FittingNullSpace();
                        }
                        else
                        {
                            if (Contains(_3dCornerSpace.Edge))
                            {
                                return Build(_3dCornerSpace.Edge, Vector2, Normal);
                            }
                            else
                            {
                                return Build(-_3dCornerSpace.Edge, Vector2, Normal);
                            }
                        }
                    }
                    else
                    {
                        if (Contains(_3dCornerSpace.Edge))
                        {
                            return Build(_3dCornerSpace.Edge, Vector1, Normal);
                        }
                        else
                        {
                            return Build(-_3dCornerSpace.Edge, Vector1, Normal);
                        }
                    }
                }
                else if (intersect is Fitting3dSpace _3space)
                {
                    return Add(_3space.OverlapFace);
                }
                else
                {
                    return Add(intersect);
                }
            }


            if (space is FittingHalfSpace3d halfspace)
            {
                // Intersect returns only a copy of this wedge, a Fitting1DSpace or an empty space,
                // so after the two checks below the cast to Fitting1DSpace always succeeds.
                var span = Intersect(halfspace.Normal);
                if (span is FittingNullSpace nullSpace)
                {
                    return nullSpace;
                }
                if (span is Fitting2DCornerSpace corner2d)
                {
                    return corner2d;
                }

                var v = (Fitting1DSpace)span;
                // The new wedge runs from an own edge to the cut line, with Vector2 used whenever
                // Vector1 was not detected.
                if (detectVector1)
                {
                    return Build(Vector1, v.Vector, Normal);
                }
                else
                {
                    return Build(Vector2, v.Vector, Normal);
                }
            }

            // Other spaces of rank 3 or higher leave the wedge as it is.
            return CreateInstance();
        }

        public override bool Contains(Vector3d vector)
        {
            // Only directions lying in the wedge's plane can be inside it.
            if (!(vector.IsPerpendicularTo(Normal, Tolerance)))
            {
                return false;
            }
            if (IsParallel(vector, Vector1))
            {
                return true;
            }
            if (IsParallel(vector, Vector2))
            {
                return true;
            }

            // With Vector1 = X, Vector2 = Y and Normal = Z, v = (1,1,0) gives X × v = (0,0,1) and
            // v × Y = (0,0,1), both along the normal, so v is inside; v = (-1,1,0) gives v × Y =
            // (0,0,-1) and is rejected.
            var cross1 = Vector3d.CrossProduct(Vector1, vector);
            var cross2 = Vector3d.CrossProduct(vector, Vector2);

            if (IsOnSameSide(cross1, Normal) && IsOnSameSide(cross2, Normal))
            {
                return true;
            }
            return false;
        }

        public override IFittingSpace CreateInstance()
        {
            return new Fitting2DCornerSpace(Vector1, Vector2, Normal);
        }

        /// <summary>
        /// A parallel normal describes the same plane, so the wedge is kept; otherwise only the
        /// line shared by the two planes can survive, in whichever orientation lies inside the
        /// wedge.
        /// </summary>
        internal IFittingSpace Intersect(Vector3d normal)
        {
            if (Normal.IsParallelTo(normal, Tolerance) != 0)
            {
                return CreateInstance();
            }
            var axis = Vector3d.CrossProduct(Normal, normal);
            axis.Unitize();

            if (Contains(axis))
            {
                return new Fitting1DSpace(axis);
            }
            if (Contains(-axis))
            {
                return new Fitting1DSpace(-axis);
            }
            return new FittingNullSpace();
        }
    }
}
