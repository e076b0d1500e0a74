/*
 * Defines the exception type for this code and its subclasses, each of which builds a message and
 * passes it to one of two base constructors. Each constructor sets two texts: the exception
 * message, which ends with a support-contact line, and InternalMessage, which leaves that line
 * out. The static helpers throw on every call with fixed wording for mesh and joint failures, so
 * code after a call to one of them never runs. Each subclass puts a header naming where the
 * failure happened (part, node, edge or parameter) in front of the caller's message.
 */
using System;
using System.Collections.Generic;

namespace BradeNor
{
    public class EndoskeletonExceptions : Exception
    {
        /// <summary>
        /// Holds the message without the support-contact line. The caller form stores the "Error in
        /// caller" header plus a trailing line break, while the single-argument form stores the
        /// message unchanged.
        /// </summary>
        internal string InternalMessage;

        /// <summary>
        /// For example, caller "Build" and message "x" give InternalMessage "Error in
        /// Build\r\nx\r\n", and the exception message is that same text followed by the support
        /// line.
        /// </summary>
        public EndoskeletonExceptions(string caller, string message)
            : base($"Error in {caller}\r\n{message}\r\nContact support@vendor.example for help.") { InternalMessage = $"Error in {caller}\r\n" + message + "\r\n"; }
        public EndoskeletonExceptions(string message)
            : base($"{message}\r\nContact support@vendor.example for help.") { InternalMessage = message; }

        /// <summary>
        /// Throws an exception when mesh faces do not form a planar polygon.
        /// </summary>
        public static void PlanarityException(string caller, IEnumerable<uint> faceList) => throw new EndoskeletonExceptions(caller, $"Mesh faces : {string.Join(",", faceList)} does not form a planar polygon.");
        /// <summary>
        /// Throws an exception when mesh is not manifold.
        /// </summary>
        public static void ManifoldException(string caller) => throw new EndoskeletonExceptions(caller, "Mesh is not manifold.");
        /// <summary>
        /// Throws an exception when input geometry is incorrect.
        /// </summary>
        public static void InvalidGeometry(string caller, string description) => throw new EndoskeletonExceptions(caller, $"Invalid geometry." + description);
        /// <summary>
        /// Throws an exception when two different types of joint listen to the same vertex index.
        /// </summary>
        public static void IncompatibleJoints(string caller, int vertIndex) => throw new EndoskeletonExceptions(caller, "Incompatible joints meet at vertex : {0}".Replace("{0}", vertIndex.ToString()));

        /// <summary>
        /// Returns nothing, like the helpers above: every call ends in a throw.
        /// </summary>
        public static void InvalidMesh(string caller) => throw new EndoskeletonExceptions(caller, $"The mesh is invalid. Try welding edges,vertices and unifying the mesh normals.");
    }

    public class EndoskeletonExceptions_InvalidPart : EndoskeletonExceptions
    {
        /// <summary>
        /// Uses the base constructor without a caller, so no "Error in" header appears. For
        /// example, partIndex 3 gives "Invalid shell 3.\r\n" followed by the message.
        /// </summary>
        public EndoskeletonExceptions_InvalidPart(string message, int partIndex) : base($"Invalid shell {partIndex}.\r\n" + message) { }
    }

    public class EndoskeletonExceptions_InvalidNode : EndoskeletonExceptions
    {
        public EndoskeletonExceptions_InvalidNode(string caller, string message, int vertIndex, int partIndex) : base(caller, $"Invalid node at vertex {vertIndex} in part {partIndex}.\r\n" + message) { }
    }

    public class EndoskeletonExceptions_InvalidJoint : EndoskeletonExceptions
    {
        public EndoskeletonExceptions_InvalidJoint(string caller, string message, int edgeIndex) : base(caller, $"Invalid joint at edge number {edgeIndex}.\r\n" + message) { }

        public EndoskeletonExceptions_InvalidJoint(string message, int edgeIndex) : base($"Invalid joint at edge number {edgeIndex}.\r\n" + message) { }

        /// <summary>
        /// The three joint constructors differ only in whether a caller header is added and whether
        /// the part number appears in the header.
        /// </summary>
        public EndoskeletonExceptions_InvalidJoint(string message, int edgeIndex, int partIndex) : base($"Invalid joint at edge number {edgeIndex} and part number {partIndex}.\r\n" + message) { }
    }

    public class EndoskeletonExceptions_InvalidJointProfile : EndoskeletonExceptions
    {
        public EndoskeletonExceptions_InvalidJointProfile(string caller, string message, int edgeIndex) : base(caller, $"Invalid profile at joint {edgeIndex}\r\n" + message) { }
    }

    public class EndoskeletonExceptions_InvalidParameter : EndoskeletonExceptions
    {
        /// <summary>
        /// The parameter name is quoted, so "gap" gives the header Invalid "gap" parameter! and
        /// then a line break.
        /// </summary>
        public EndoskeletonExceptions_InvalidParameter(string caller, string parameterName, string message) : base(caller, $"Invalid \"{parameterName}\" parameter!\r\n" + message) { }

        public EndoskeletonExceptions_InvalidParameter(string parameterName, string message) : base($"Invalid \"{parameterName}\" parameter!\r\n" + message) { }
    }

    public class EndoskeletonExceptions_InvalidMesh : EndoskeletonExceptions
    {
        public EndoskeletonExceptions_InvalidMesh(string caller, string message) : base(caller, $"Invalid mesh.\r\n" + message) { }
    }
}
