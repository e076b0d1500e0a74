using System.Collections.Generic;
using Rhino.Geometry;
namespace BradeNor{
    /// <summary>
    /// Base for per-joint geometry that is cut from or added to a part along a joint.
    /// </summary>
    public abstract class JointModifier
    {

        /// <summary>
        /// Returns breps for the given part at the given joint. Implementations may yield lazily.
        /// </summary>
        public abstract IEnumerable<Brep> ConstructGeometry(Part part, Joint joint);        

        /// <summary>
        /// Converts this JointModifier (Container) to a new instance of JointModifier (Element)
        /// </summary>       
        /// <returns></returns>
        public abstract JointModifier Create();
    }
}
