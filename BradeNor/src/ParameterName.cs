/*
 * Named parameter descriptors: each one pairs a display name, short initials, a description and a
 * ParameterType, and there is one shared static value per parameter. A descriptor converts
 * implicitly to its Name, so it can be used wherever a string name is expected.
 */
namespace BradeNor
{        public struct ParameterName
    {
        /// <summary>
        /// This is the value the implicit string conversion returns; several descriptors below
        /// share the same Name.
        /// </summary>
        public string Name;
        /// <summary>
        /// Not unique across this set: M is used by Mesh and Material, C by Configuration, Count
        /// and finger Spacing, S by Shell, Spacing, Solid and Sequence, and R by Record and
        /// Reverse.
        /// </summary>
        public string Initials;
        /// <summary>
        /// May be empty, as for Breps, Surface and Joint, and some texts contain embedded \r\n line
        /// breaks.
        /// </summary>
        public string Description;
        public ParameterType ParameterType;

        /// <summary>
        /// Stores the four values as given, with no check for empty or repeated text.
        /// </summary>
        public ParameterName(string name, string initials, string description,ParameterType parameterType)
        {
            this.Name = name;
            this.Initials = initials;
            this.Description = description;
            ParameterType = parameterType;
        }
        /// <summary>
        /// Returns Name only, so Node and NodeElement both become "Node"; Shell and ShellElement,
        /// and Joint and JointElement, collide the same way.
        /// </summary>
        public static implicit operator string(ParameterName p) => p.Name;
        /// <summary>
        /// These static fields hold struct values, so each read gives the caller its own copy of
        /// the descriptor.
        /// </summary>
        public static ParameterName Assembly = new ParameterName("Assembly", "AM", "The assembly represent the mesh or poly-surface with planar sheets and other information needed in order to produce fabrication parts.",ParameterType.Object);
        public static ParameterName Node = new ParameterName("Node","N", "Information needed to resolve intersection of parts at vertices of the assembly.",ParameterType.Object);

        /// <summary>
        /// Same Name as Node; only the initials NE and the description tell the two apart.
        /// </summary>
        public static ParameterName NodeElement = new ParameterName("Node", "NE", "The resulted geometry",ParameterType.Object);
        public static ParameterName CornerElement = new ParameterName("Corner element", "CE", "",ParameterType.Object);
        /// <summary>
        /// ShellIndex, JointIndex and NodeIndex all use ParameterType.Int and differ only in their
        /// text.
        /// </summary>
        public static ParameterName ShellIndex = new ParameterName("Shell index", "SI", "Index of the shell elements associated with this element",ParameterType.Int);
        public static ParameterName JointIndex = new ParameterName("Joint index", "JI", "Index of the joint elements associated with this element",ParameterType.Int);
        public static ParameterName NodeIndex = new ParameterName("Node index", "NI", "Index of the node elements associated with this element",ParameterType.Int);
        /// <summary>
        /// Its initials M are also used by Material.
        /// </summary>
        public static ParameterName Mesh= new ParameterName("Mesh", "M", "Input mesh",ParameterType.Mesh);
        public static ParameterName Breps= new ParameterName("Breps","B","",ParameterType.Brep);
        public static ParameterName Geoms= new ParameterName("Geometries","Geom","",ParameterType.Geometry);
        public static ParameterName PlanarBreps = new ParameterName("Planar Breps", "PB", "A set of planar breps.",ParameterType.Brep);

        /// <summary>
        /// Surface is typed Brep.
        /// </summary>
        public static ParameterName Surface = new ParameterName("Surface","Srf","",ParameterType.Brep);
        /// <summary>
        /// Shell and ShellElement share the Name "Shell"; only S and SE, and the description,
        /// differ.
        /// </summary>
        public static ParameterName Shell = new ParameterName("Shell","S","",ParameterType.Object);
        public static ParameterName ShellElement = new ParameterName("Shell","SE","A shell in assembly",ParameterType.Object);

        /// <summary>
        /// Joint and JointElement share both the Name and an empty description; only J and JE
        /// differ.
        /// </summary>
        public static ParameterName Joint = new ParameterName("Joint", "J", "",ParameterType.Object);
        public static ParameterName JointElement = new ParameterName("Joint", "JE", "",ParameterType.Object);
        /// <summary>
        /// The two plane descriptions tie the top plane to the face normal's direction and the
        /// bottom plane to the opposite direction.
        /// </summary>
        public static ParameterName TopPlane= new ParameterName("Top Plane","TPln","The plane of the top face of the part. (in direction of the face normal in PPS)",ParameterType.Plane);
        public static ParameterName BottomPlane = new ParameterName("Bottom Plane", "BPln", "The plane of the bottom face of the part. (opposite to the direction of the face normal in PPS)",ParameterType.Plane);
        public static ParameterName JointAngle = new ParameterName("Joint angle","JA","The angle between two consecutive shells at the joint. For manifold joints only the internal angle is return.",ParameterType.Double);

        public static ParameterName NodePlane = new ParameterName("Node Plane", "NPln", "Plane at the node",ParameterType.Plane);

        public static ParameterName NodeVertex= new ParameterName("Node Vertex","Pt","The vertex location",ParameterType.Point);
        public static ParameterName ProfileSegment = new ParameterName("Profile segment", "Pseg", "A segment in a profile",ParameterType.Object);
        public static ParameterName SegmentType = new ParameterName("Segment direction","Dir","Set to true if the profile is flipped with respect to the joint",ParameterType.Bool);
        public static ParameterName SegmentLength= new ParameterName("Segment length","Len","Length of the segment",ParameterType.Double);
        /// <summary>
        /// The description gives the unit as degrees, and the type is Angle.
        /// </summary>
        public static ParameterName AngleThreshold = new ParameterName("Angle threshold", "Ang", "The angle threshold in degree",ParameterType.Angle);


        public static ParameterName ReferencePlane = new ParameterName("Reference plane","Pln","The reference plane",ParameterType.Plane);
        /// <summary>
        /// The description holds an embedded line break and asks that this value match across all
        /// components.
        /// </summary>
        public static ParameterName PlanarityTolerance= new ParameterName("Planarity tolerance","PlTol","The deviation of the surface of the polygon from a plane.\r\n This value must be consistent through all components of EndoFrame. ",ParameterType.Double);
        public static ParameterName ProximityTolerance = new ParameterName("Proximity tolerance", "PrTol", "The minimum distance which two points are considered as distinct.",ParameterType.Double);


        /// <summary>
        /// The connector, bracket and frame descriptions each put a \r\n line break between
        /// sentences.
        /// </summary>
        public static ParameterName Connector2D = new ParameterName("2D Connector", "2DC", "In an Endo-Frame structure connects the frames in a same plane to each other and to the shell element.\r\nThis object can be normally produced by laser cutting.  ",ParameterType.Object);
        public static ParameterName Connector3D = new ParameterName("3D Connector","3DC","In an Endo-Frame structure connects the frames in different planes.\r\n This object may be printed by 3D printer.",ParameterType.Object);
        public static ParameterName Bracket = new ParameterName("Bracket","Brc","In an Endo-Frame structure connects the frames with 3D connectors.\r\n The geometry of the brackets do not depend on its location in the Endo-Frame, hence can be produced by mass production techniques.",ParameterType.Object);
        public static ParameterName Frame = new ParameterName("Frame","Fr","In an Endo-Frame structure connects shells in different side of a joint to each other.\r\n A frame has a consistent cross section throught its length (ususally a rectangle) which only needs to be cut in certain lengths.",ParameterType.Object);
        public static ParameterName Material = new ParameterName("Material","M","Information about the physical properties of the shell material and available sizes.",ParameterType.Object);


        public static ParameterName Record = new ParameterName("Record","R","log of information about the elements in the assembly",ParameterType.Text);
        /// <summary>
        /// Shares the Name "Spacing" with FingerSpacing, so the two convert to the same string.
        /// </summary>
        public static ParameterName Spacing= new ParameterName("Spacing","S","Space between the elements",ParameterType.Double);
        /// <summary>
        /// Its initials R are also used by Record.
        /// </summary>
        public static ParameterName ReverseJoint = new ParameterName("Reverse","R","Reverse the joint treatment along the edge.",ParameterType.Bool);
        public static ParameterName PolygonSurface= new ParameterName("Planar Polysurface","PPS","A topological object consists of vertices , edges and planar shapes which is used for creating assemblies.",ParameterType.Object);
        public static ParameterName FilletRadius = new ParameterName("Fillet radius","FR","The radius to fillet the edges of the shell element",ParameterType.Double);
        /// <summary>
        /// The field name NodeCofig stands as written; it displays as Configuration with initials
        /// C.
        /// </summary>
        public static ParameterName NodeCofig = new ParameterName("Configuration","C","Change this value to explore different configurations of the shells around the node",ParameterType.Int);
        public static ParameterName BoundingRectangle = new ParameterName("Bounding rectangle", "BR", "The smallest rectangle contains the planar polygon",ParameterType.Rectangle);
        public static ParameterName MaterialSheet= new ParameterName("Material sheet","MS","A rectangle object representing the material sheet",ParameterType.Rectangle);

        /// <summary>
        /// Typed Bool; OrthogonalNode passes a matching cleanup flag to its base and reads it back
        /// as CleanUpNode.
        /// </summary>
        public static ParameterName CleanUpNode = new ParameterName("Cleanup","Cl","Remove the extension of each part above or behind other parts.",ParameterType.Bool);
        public static ParameterName DovetailSettings = new ParameterName("Dovetail joint setting","DTS","Control the geometry of the dovetail joint",ParameterType.Object);

        /// <summary>
        /// Its initials S are also used by Shell, Spacing and Sequence.
        /// </summary>
        public static ParameterName SolidPart = new ParameterName("Solid","S","The solid geometry of the part if exist",ParameterType.Brep);
        public static ParameterName RawSurface = new ParameterName("Boundary surfaces","BS","The surfaces around the part which defines the raw part.",ParameterType.Brep);
        public static ParameterName RawPoly = new ParameterName("Raw part","RP","The polyline around the part on the top plane. You may use this for nesting.",ParameterType.Curve);
        /// <summary>
        /// Typed Double; OrthogonalNode passes an offset to its base and reads it back as
        /// VertexOffset.
        /// </summary>
        public static ParameterName NodeVertexOffset = new ParameterName("Offset","O","The joint treatment starts by an offset from the vertex location.",ParameterType.Double);
        public static ParameterName TargetPlane = new ParameterName("Target Plane","TP","The plane on the top surface of the part on the milling surface.",ParameterType.Plane);

        /// <summary>
        /// FingerCount and FingerSpacing both use initials C, so only their Name and type tell them
        /// apart.
        /// </summary>
        public static ParameterName FingerCount = new ParameterName("Count","C","Number of fingers",ParameterType.Int);
        public static ParameterName FingerSpacing = new ParameterName("Spacing", "C", "Space between fingers",ParameterType.Double);
        public static ParameterName EdgeSupport = new ParameterName("Edge Support","ES", "A 'V' shape support perpendicular to the edge of the assembly which supports the adjacent shells.",ParameterType.Object);

        /// <summary>
        /// FittingDirection is typed Vector, while PartSequence is an Object whose description
        /// calls it ordered lists of part indices.
        /// </summary>
        public static ParameterName FittingDirection = new ParameterName("Fitting Direction","FD", "The direction in which the part can be placed into an assembly.",ParameterType.Vector);
        public static ParameterName PartSequence = new ParameterName("Sequence","S", "Set of ordered lists of part indices to be assembled.",ParameterType.Object);

    }
}
