/*
 * Holds dovetail joint parameters as settable members, filled either with caller values by the
 * full constructor or with fixed defaults by the parameterless one, and optimumSettings records
 * which of the two built the object.
 */
namespace BradeNor
{
        /// <summary>
        /// Dovetail parameters; the parameterless constructor marks the defaults as optimum
        /// settings.
        /// </summary>
        public class DoveTailJointSetting
    {
        public bool optimumSettings;
       
        public double Radius { get; set; }

        public double Offset { get; set; }
       
        public bool IsMitered { get; set; }

        public double TailDistance { get; set; } = 1;

        public double TailLength { get; set; } = 1;


        /// <summary>
        /// The parameterless constructor overrides this initializer with 0.141.
        /// </summary>
        public double TailAngle { get; set; } = 10;

        /// <summary>
        /// Unlike its neighbours this is a field, though both constructors assign it as well.
        /// </summary>
        public bool OptimizeForFitting = true;
        public bool Symmetric { get; set; } = true;

        public DoveTailJointSetting(bool isMitered, double angle, double tLength, double tSpacing, double offset, double radius, 
                                            bool symmetric, bool optimizeFitting)
        {
            // Values are stored exactly as given, with no range checks.
            TailAngle = angle;
            TailLength = tLength;
            TailDistance = tSpacing;
            Radius = radius;
            Symmetric = symmetric;
            Offset = offset;
            OptimizeForFitting = optimizeFitting;
            // Explicit values switch optimumSettings off.
            optimumSettings = false;
            IsMitered = isMitered;
        }

        /// <summary>
        /// IsMitered is not assigned here, so it keeps its default of false.
        /// </summary>
        public DoveTailJointSetting()
        {
            TailAngle = 0.141;
            TailLength = 1;
            TailDistance = 1;
            Radius = 0;
            Symmetric = true;
            Offset = 0;
            OptimizeForFitting = true;
            optimumSettings = true;
        }

    }
}
