using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BradeNor.Simulation
{
    /// <summary>
    /// A fitting Space that span on 3 dimension with a number of border faces
    /// </summary>
    public class Fitting3dSpace : IFittingSpace
    {
        /// <summary>
        /// Border faces of the region. The list is shared with clones made by CreateInstance;
        /// Intersect works on copies of the faces, so it changes none of them.
        /// </summary>
        public List<Fitting2DCornerSpace> Faces;

        public Fitting2DCornerSpace OverlapFace { get; set; }

        public Fitting3dSpace(List<Fitting2DCornerSpace> faces)
        {
            Faces = faces;
        }

        /// <summary>
        /// Sum of both edge vectors of every face, unitized. If they cancel out, Unitize fails and
        /// the zero vector is returned.
        /// </summary>
        public override Vector3d Direction
        {
            get
            {
                Vector3d res = Vector3d.Zero;

                foreach (var item in Faces)
                {
                    res += item.Vector1 + item.Vector2;
                }


                res.Unitize();

                return res;
            }
        }

        public override int Dimension => 6;

        /// <summary>
        /// Lower-ranked spaces handle the pairing, so each type only needs to handle types of equal
        /// or higher Dimension.
        /// </summary>
        public override IFittingSpace Add(IFittingSpace space)
        {
            if (space.Dimension < Dimension)
            {
                return space.Add(this);
            }
            if (space is Fitting3dSpace)
            {
                Fitting3dSpace space1 = (Fitting3dSpace)space;

                // Starts from this space's face list and cuts it by one face normal of the other
                // space at a time. It stops early once the result drops below a 3D region; a
                // line left then is tested against the whole other space.
                Fitting3dSpace cloneOfSpace = new Fitting3dSpace(Faces);

                foreach (Fitting2DCornerSpace face in space1.Faces)
                {
                    var s = cloneOfSpace.Intersect(face.Normal);

                    if (s is Fitting3dSpace fitting3D)
                    {
                        cloneOfSpace = fitting3D;

                        continue;
                    }
                    else if (s is Fitting2DCornerSpace fitting2DCorner)
                    {
                        return face.Add(fitting2DCorner);
                    }
                    else if (s is Fitting1DSpace fitting1D)
                    {
                        return fitting1D.Add(space1);
                    }
                    else
                    {
                        return new FittingNullSpace();
                    }
                }

                return cloneOfSpace;
            }
            else if (space is Fitting3dCornerSpace)
            {
                Fitting3dCornerSpace cornerSpace = (Fitting3dCornerSpace)space;

                var s = Intersect(cornerSpace.Normal1);

                if (s is Fitting3dSpace)
                {
                    return ((Fitting3dSpace)s).Intersect(cornerSpace.Normal2);
                }
                else
                {
                    return s.Add(new FittingHalfSpace3d(cornerSpace.Normal2));
                }
            }
            else if (space is FittingHalfSpace3d)
            {
                return Intersect(((FittingHalfSpace3d)space).Normal);
            }

            // Any other type of equal or higher rank leaves this region unchanged.
            return CreateInstance();

        }

        public override IFittingSpace CreateInstance()
        {
            return new Fitting3dSpace(Faces);
        }

        public override bool Contains(Vector3d vector)
        {
            return Faces.All(f => IsOnSameSide(vector, f.Normal));
        }

        /// <summary>
        /// Cuts this region with the half space on the positive side of a unit normal. The faces
        /// that cross the cut plane have their edge vectors rewritten in copies of the faces.
        /// </summary>
        internal IFittingSpace Intersect(Vector3d normal)
        {
            if (!normal.IsUnitVector)
            {
                // Only unit normals are accepted, because the parallel and side tests compare
                // directions.
                throw new Exception("Vector must be unique length");
            }
            List<Fitting1DSpace> _vectors = new List<Fitting1DSpace>();
            List<Fitting2DCornerSpace> faces = Faces.Select(f => new Fitting2DCornerSpace(f)).ToList();

            foreach (Fitting2DCornerSpace face in faces)
            {
                var space = face.Intersect(normal);
                
                if (space is Fitting1DSpace)
                {
                    var _space = (Fitting1DSpace)space;

                    //The A_NormalCrossingFace Is First Face

                    if (_vectors.Count == 0)
                    {
                        _vectors.Add(_space);

                        //Assign The Direction Of The A_NormalCrossingFace Towards The Space

                        if (IsOnSameSide(face.Vector1, normal))
                        {
                            // The edge on the kept side stays, and the other edge is moved onto
                            // the intersection line, unless it already lies along that line.
                            if (!IsParallel(face.Vector1, _space.Vector))
                            {
                                face.Vector2 = _space.Vector;
                            }
                        }
                        else
                        {
                            if (!IsParallel(face.Vector2, _space.Vector))
                            {
                                face.Vector1 = _space.Vector;
                            }
                        }
                    }
                    else if (_vectors.Count == 1)
                    {
                        //The B_SetionNormalCrossingFace Is 2nd Face

                        if (!IsParallel(_vectors[0].Vector, _space.Vector))
                        {
                            _vectors.Add(_space);

                            if (IsOnSameSide(face.Vector1, normal))
                            {
                                if (!IsParallel(face.Vector1, _space.Vector))
                                {
                                    face.Vector2 = _space.Vector;
                                }
                            }
                            else
                            {
                                if (!IsParallel(face.Vector2, _space.Vector))
                                {
                                    face.Vector1 = _space.Vector;
                                }
                            }

                            List<Fitting2DCornerSpace> newFaces = new List<Fitting2DCornerSpace>();

                            foreach (var item in faces)
                            {
                                if (IsOnSameSide(item.Vector1, normal) && IsOnSameSide(item.Vector2, normal))
                                {
                                    newFaces.Add(item);
                                }
                            }

                            var overlapFace = newFaces.Find(_f => _f.Normal.IsParallelTo(normal, Tolerance) == 1);

                            // Only one face lies fully on the kept side, so the result collapses
                            // to that 2D corner.
                            if (newFaces.Count == 1)
                            {
                                return newFaces[0];
                            }
                            else if (newFaces.Count == Faces.Count && overlapFace != null) // Case the new Vectors are on the same side
                            {
                                Fitting3dSpace space1 = new Fitting3dSpace(faces);

                                // Every face is kept and one lies in the cut plane, so the plane
                                // only touches the region. OverlapFace records that face.
                                space1.OverlapFace = overlapFace;

                                return space1;
                            }
                            else
                            {
                                // A new face spanned by the two intersection lines closes the
                                // region along the cut plane.
                                Fitting2DCornerSpace face2d = Fitting2DCornerSpace.Build(_vectors[0].Vector, _vectors[1].Vector, normal);
                                newFaces.Add(face2d);

                                return new Fitting3dSpace(newFaces) { OverlapFace = face2d };
                            }
                        }
                    }
                    
                }

                else if (space is Fitting2DCornerSpace)
                {
                    // A face lies in the cut plane. The whole region is kept when that face's
                    // normal points toward the kept side, otherwise only the face remains.
                    if (IsOnSameSide(normal, face.Normal))
                    {
                        return this;
                    }
                    else
                        return face;
                }

            }

            //// Check If No Vectors Intersect 

            if (_vectors.Count == 0)
            {
                // No face crosses the plane, so the region is either entirely kept or entirely
                // removed. Faces[0] decides which, so Faces must not be empty.
                if (IsOnSameSide(Faces[0].Vector1, normal))
                {
                    return CreateInstance();

                }
                else
                    return new FittingNullSpace();
            }

            else if (IsOnSameSide(Faces[0].Vector1, normal) && IsOnSameSide(Faces[0].Vector2, normal))
            {
                return this;
            }
            else return _vectors[0];
        }

        public Brep[] ToGeom()
        {
            List<Brep> faces = new List<Brep>();
            foreach (Fitting2DCornerSpace face in Faces)
            {
                // Each face is drawn as a triangle with legs 100 units long from the origin.
                Brep _face = Brep.CreateFromCornerPoints(new Point3d(0, 0, 0), new Point3d(100 * face.Vector1), new Point3d(100 * face.Vector2), 0.01);
                faces.Add(_face);
            }
            return Brep.JoinBreps(faces, 0.01);
        }
    }
}
