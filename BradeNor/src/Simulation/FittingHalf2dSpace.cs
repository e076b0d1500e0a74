/*
 * Models a half-plane of directions through the origin: the vectors lying in Plane whose dot
 * product with Plane.XAxis is not clearly negative, so Plane.YAxis runs along the boundary line.
 * Add intersects this half-plane with another space, and a space of lower Dimension is handed the
 * work, so each pair of types is resolved by the lower-ranked one. Results include the same
 * half-plane, the boundary line in both directions, a ray, a 2D corner or the empty space. Most
 * branches start from Intersect.
 */
using Rhino.Geometry;

namespace BradeNor.Simulation
{
    public class FittingHalf2dSpace : IFittingSpace
    {
        public Plane Plane;

        public FittingHalf2dSpace(Plane plane)
        {

            this.Plane = plane;

        }
        /// <summary>
        /// binormal = edge × normal lies in the plane at right angles to edge. It becomes XAxis,
        /// flipped if it points away from direction, so the kept side faces direction.
        /// </summary>
        public FittingHalf2dSpace(Vector3d normal, Vector3d edge, Vector3d direction)
        {
            Vector3d binormal = Vector3d.CrossProduct(edge, normal);

            binormal.Unitize();

            if (IsOnSameSide(binormal, direction))
            {
                Plane = new Plane(new Point3d(0, 0, 0), binormal, edge);
            }
            else
            {
                Plane = new Plane(new Point3d(0, 0, 0), -binormal, edge);
            }


        }

        public override Vector3d Direction
        {
            get
            {
                return Plane.XAxis;
            }
        }

        public override int Dimension => 4;

        public override IFittingSpace Add(IFittingSpace space)
        {
            if (space.Dimension < Dimension)
            {
                return space.Add(this);
            }
            if (space is FittingHalf2dSpace)
            {
                FittingHalf2dSpace space1 = (FittingHalf2dSpace)space;

                if (space1.Plane.Normal.IsParallelTo(Plane.Normal, Tolerance) != 0)
                {
                    // The planes coincide. The same XAxis gives the same half-plane, while
                    // opposite XAxes leave only the shared boundary line, usable both ways.
                    int isParallel = Plane.XAxis.IsParallelTo(space1.Plane.XAxis, IFittingSpace.Tolerance);

                    if (isParallel == 1)
                    {
                        return CreateInstance();
                    }
                    else if (isParallel == -1)
                    {
                        return new Fitting1DBidirectionalSpace(Plane.YAxis);
                    }
                    else
                    {
                        // Crossing boundaries: each edge is the sense of one boundary line that
                        // lies inside the other half-plane, and the two edges bound the corner.
                        Vector3d edge1 = Contains(space1.Plane.YAxis) ? space1.Plane.YAxis : -space1.Plane.YAxis;

                        Vector3d edge2 = space1.Contains(Plane.YAxis) ? Plane.YAxis : -Plane.YAxis;

                        return Fitting2DCornerSpace.Build(edge1, edge2, Plane.Normal);
                    }
                }
                else
                {
                    // Different planes: the line where they meet, clipped to this half-plane, is
                    // then combined with the other half-plane.
                    IFittingSpace space2 = this.Intersect(space1.Plane.Normal);

                    return space1.Add(space2);
                }


            }
            else if (space is FittingPlanarSpace)
            {
                Plane otherPlane = ((FittingPlanarSpace)space).Plane;


                if (otherPlane.Normal.IsParallelTo(Plane.Normal, Tolerance) != 0)
                {
                    return CreateInstance();
                }
                else
                {
                    return this.Intersect(otherPlane.Normal);
                }
            }
            else if (space is Fitting3dSpace || space is Fitting3dCornerSpace)
            {
                return space.Add(new Fitting2DCornerSpace(this));
            }
            else if (space is FittingHalfSpace3d)
            {
                FittingHalfSpace3d space1 = (FittingHalfSpace3d)space;

                // A half-space normal along the plane normal puts the whole plane on its boundary,
                // which IsOnSameSide counts as inside, so nothing is cut.
                if (space1.Normal.IsParallelTo(Plane.Normal, Tolerance) != 0)
                {
                    return this.CreateInstance();
                }
                else
                {
                    IFittingSpace space2 = this.Intersect(space1.Normal);

                    // A bidirectional result means the cut line runs along this boundary. In that
                    // case either the whole half-plane lies in the half-space or only that line
                    // does.
                    if (space2 is Fitting1DBidirectionalSpace)
                    {
                        if (space1.Contains(Plane.XAxis))
                        {
                            return CreateInstance();
                        }
                        else
                            return space2;
                    }
                    else
                    {
                        // Otherwise the corner is bounded by the part of this boundary line inside
                        // the half-space and by the ray from the cut.
                        Vector3d edge1 = space1.Contains(Plane.YAxis) ? Plane.YAxis : -Plane.YAxis;

                        Vector3d edge2 = space2.Direction;

                        return Fitting2DCornerSpace.Build(edge1, edge2, Plane.Normal);

                    }
                }


            }

            else
                return CreateInstance();
        }

        public override bool Contains(Vector3d vector)
        {
            return vector.IsPerpendicularTo(Plane.Normal) && IsOnSameSide(vector, Plane.XAxis);
        }

        public override IFittingSpace CreateInstance()
        {
            return new FittingHalf2dSpace(Plane);
        }


        /// <summary>
        /// The cross product of the two normals gives the line shared by this plane and the plane
        /// with the given normal. Add in this class calls Intersect only after ruling out parallel
        /// normals, where that product would be zero. Testing each sense of the line against
        /// Contains yields both directions, one ray, or the empty space.
        /// </summary>
        public IFittingSpace Intersect(Vector3d normal)
        {
            Vector3d vector = Vector3d.CrossProduct(Plane.Normal, normal);

            vector.Unitize();

            if (Contains(vector))
            {
                if (Contains(-vector))
                {
                    return new Fitting1DBidirectionalSpace(vector);
                }
                else
                    return new Fitting1DSpace(vector);
            }
            else
            {
                if (Contains(-vector))
                {
                    return new Fitting1DSpace(-vector);
                }
                else
                    return new FittingNullSpace();
            }
        }
    }
}
