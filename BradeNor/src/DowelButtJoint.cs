/*
 * Builds cylindrical dowels for a butt joint between plate parts. It keeps the dowels for display
 * and adds them to the parts as voids. GenerateBreps first lets the base class build its geometry.
 * It then reads the cross-section map at the joint's start end and calls generateDowels for each
 * cross-section path that should receive dowels. generateDowels spreads the dowels along a line
 * between the start and end planes. GetFittingSpace gives the single direction in which one part
 * slides onto another, chosen from the part order in Config and from _direction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using BradeNor.Simulation;

namespace BradeNor
{
    public class DowelButtJoint: Butt_Joint
    {
        double _diameter;
        double _depth;
        double _spacing;
        /// <summary>
        /// When _number is 0 the dowels are laid out by _spacing; any other value is used as the
        /// dowel count.
        /// </summary>
        int _number;
        /// <summary>
        /// Stays null until GenerateBreps gets a map that is not a NullJointMap; GetGeoms returns
        /// an empty array while it is null.
        /// </summary>
        List<Brep> _dowels;
        /// <summary>
        /// 0 drills across the joint, perpendicular to the profile tangent and JointDirection; any
        /// other value drills against the path axis.
        /// </summary>
        int _direction;

        public DowelButtJoint(int edgeIndex, int config, double gap, double extension, bool joinCoplanarParts, double angleTolerance, double diameter, double depth, double spacing , int number , int direction) 
            : base(edgeIndex, config, gap, extension, joinCoplanarParts, angleTolerance)
        {
            _diameter = diameter;
            _spacing = spacing;
            _depth = depth;
            _number = number;
            _direction = direction;
        }

        /// <summary>
        /// Returns one capped cylinder for each distance along the path's centre line; the callers
        /// add them as voids.
        /// </summary>
        List<Brep> generateDowels(CrossSectionPath path)
        {

            List<Brep> geom = new List<Brep>();

            // The dowel line runs through the midpoint of the offset profile's ends, projected
            // onto the start and end planes, so the dowels are spread between those two planes.
            var midPath = 0.5 * (path.OffsetProfile.PointAtStart + path.OffsetProfile.PointAtEnd);
            var pa = StartPlane.ClosestPoint(midPath);
            var pb = EndPlane.ClosestPoint(midPath);
            var line = new Line(pa, pb);

            double radius = _diameter / 2;

            // The default drilling direction points against the path axis.
            var normal = -path.Axis;

            if (_direction == 0) // joint direction
            {
                // The cross product is perpendicular to both the profile tangent and the joint
                // direction. Reversing it when it has a positive component along the axis keeps it
                // pointing against the axis, as the default does.
                normal = Vector3d.CrossProduct(path.OffsetProfile.TangentAtStart, this.JointDirection);
                if (normal * path.Axis > 0)
                {
                    normal.Reverse();
                }
                
            }



            var pln = new Plane(pa, normal);

            // A zero count means lay out by spacing; otherwise lay out by count, with the diameter
            // passed in either case.
            var distances = _number == 0 ? Helpers.Repeat(line.Length, _spacing, _diameter) : Helpers.Repeat(line.Length, _number, _diameter);

            foreach (var distance in distances)
            {
                // distance / line.Length turns a distance into the Line's normalized parameter: 30
                // on a 120-long line gives 0.25, a quarter of the way from pa.
                var cir = new Circle(pln.CopyAndMove(line.PointAt(distance / line.Length)), radius);
                // The cylinder is extruded 2 * depth from the circle's plane and then moved back
                // by depth, so it reaches depth on each side of the dowel plane.
                var brep = Extrusion.Create(cir.ToNurbsCurve(), _depth * 2, true).ToBrep();
                brep.Translate(-_depth * normal);
                geom.Add(brep);
            }


            return geom;
        }

        internal override void GenerateBreps(ref Messenger messenger)
        {
            base.GenerateBreps(ref messenger);
            var crossSectionMap = GetCrossSectionMap(JointEnd.Start);
            // The method returns here before _dowels is assigned, so any earlier value is kept.
            if (crossSectionMap is NullJointMap)
                return;

            _dowels = new List<Brep>();

            if (crossSectionMap is ButtJointMap)
            {
                var crossMap = (crossSectionMap as ButtJointMap).ButtJointDiagram;

                foreach (var node in crossMap.NodeArray)
                {
                    var paths = crossMap.GetPathByNode(node);
                    // Sorting by position in Config puts the paths in the configured part order,
                    // so index 0 is the first part.
                    var queryList = paths.OrderBy(p => Array.IndexOf(crossSectionMap.Config, p.Key)).Cast<CrossSectionPath>().ToList(); // Get all cross sections for the current node
                    if (JoinCoplanarParts)
                    {
                        // With coplanar joining, a coplanar first path drops its whole coplanar
                        // group; otherwise only the first path is dropped. Each remaining path
                        // gets dowels.
                        if (queryList[0].IsCoplanar != -1)
                            queryList.RemoveAll(p => p.IsCoplanar != -1);
                        else
                            queryList.RemoveAt(0);
                    }
                    else
                        queryList.RemoveAt(0);


                    // SelectMany is deferred, so each enumeration (the AddRange and every pass of
                    // the loop below) runs generateDowels again and creates new Brep instances.
                    var dowels = queryList.SelectMany((p) => generateDowels((CrossSectionPath)crossSectionMap.GetPathByKey(p.Key)));
                    _dowels.AddRange(dowels);


                    // Voids go to every part on the node, including the paths dropped above.
                    foreach (var pair in paths)
                    {
                        Parts[pair.Key].Voids.AddRange(dowels);
                    }
                }
                return;
            }

            // Other map kinds take their dowels from the path of the second part in Config, and
            // every part gets the same Brep instances as voids.
            _dowels = generateDowels((CrossSectionPath)crossSectionMap.GetPathByKey(crossSectionMap.Config[1]));
            foreach (var part in Parts.Values)
            {
                part.Voids.AddRange(_dowels);
            }

        }

        public override IFittingSpace GetFittingSpace(int movingPart, int fixPart)
        {

            IFittingSpace fittingSpace = new FittingSpace();
            var crossSectionMap = GetCrossSectionMap(JointEnd.Start);
            var movingPath = (CrossSectionPath)crossSectionMap.GetPathByKey(movingPart);
            var fixedPath = (CrossSectionPath)crossSectionMap.GetPathByKey(fixPart);

            var movingAxis = movingPath.Axis;


            // Coplanar parts slide along the moving part's own axis.
            if (movingPath.IsCoplanarWith(fixedPath)) // Handle connecting parts that are coplanar
            {
                return new Fitting1DSpace(movingAxis);
            }

            // The positions of the two parts in Config decide which branch below applies.
            int movingOrder = Array.IndexOf(crossSectionMap.Config, movingPart);
            int fixedOrder = Array.IndexOf(crossSectionMap.Config, fixPart);

            if (movingOrder > fixedOrder)
            {
                // A positive dot product means the moving axis points to the fixed part's top
                // side. With _direction 0 the part moves along that top normal (the bottom normal
                // otherwise); other values move it along its own axis.
                if (movingAxis * fixedPath.TopPlane.Normal > 0)
                {
                    if(_direction == 0)
                        return new Fitting1DSpace(fixedPath.TopPlane.Normal);
                    else
                        return new Fitting1DSpace(movingPath.Axis);
                }
                else
                {
                    if (_direction == 0)
                        return new Fitting1DSpace(fixedPath.BottomPlane.Normal);
                    else
                        return new Fitting1DSpace(movingPath.Axis);
                }
            }
            else
            {
                // When the moving part comes earlier in Config, _direction 0 picks its bottom
                // normal if its top normal has a positive component along the fixed axis, and its
                // top normal otherwise. Other values move it against the fixed axis.
                if (movingAxis * fixedPath.TopPlane.Normal > 0)
                {
                    if (_direction == 0)
                    {

                        if ((movingPath.TopPlane.Normal * fixedPath.Axis) > 0)
                            return new Fitting1DSpace(movingPath.BottomPlane.Normal);
                        else
                            return new Fitting1DSpace(movingPath.TopPlane.Normal);
                    }
                    else
                        return new Fitting1DSpace(-fixedPath.Axis);
                }
                else
                {
                    if (_direction == 0)
                    {
                        if ((movingPath.TopPlane.Normal * fixedPath.Axis) > 0)
                            return new Fitting1DSpace(movingPath.BottomPlane.Normal);
                        else
                            return new Fitting1DSpace(movingPath.TopPlane.Normal);
                    }
                    else
                        return new Fitting1DSpace(-fixedPath.Axis);
                }
            }
        }

        /// <summary>
        /// Returns the dowels from the last GenerateBreps, or an empty array if none were made.
        /// </summary>
        public override GeometryBase[] GetGeoms()
        {
            if (_dowels != null)
            {
                return this._dowels.ToArray();
            }

            return new GeometryBase[0];

        }

        public override Joint Create(int edgeIndex)
        {
            // Copies every setting, including the dowel parameters, onto a joint for another edge.
            return new DowelButtJoint(edgeIndex, Config, Gap, Extension, JoinCoplanarParts, AngleTolerance, _diameter, _depth, _spacing, _number, _direction);
        }
    }
}
