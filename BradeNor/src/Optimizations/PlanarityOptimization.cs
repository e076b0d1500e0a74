/*
 * Flattens a mesh's faces by moving its vertices under per-vertex constraints. The constructor
 * works on a copy with identical vertices merged, normals unified and the mesh compacted, then
 * builds the PolyMesh whose constraint, polygon and index maps both solvers use.
 * GradientBaseSolver minimises a weighted planarity, stiffness and optional edge-length objective
 * with bounded BFGS. ForceBasedSolver instead moves constraint points step by step and writes them
 * to M at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Accord.Math.Optimization;
using Accord.Math.Differentiation;
using Rhino;
using Rhino.Geometry;

namespace BradeNor.Optimizations
{
    public class PlanarityOptimization
    {
        private PolyMesh _polyMesh;
        public Mesh M;

        private double[] _initialState;
        private int _numVariables;

        public PlanarityOptimization(Mesh mesh, List<Constrain> constrains)
        {
            // Working on a duplicate leaves the caller's mesh as it was, and merging lets faces
            // that touched at equal coordinates share one vertex.
            M = mesh.DuplicateMesh();
            M.Vertices.CombineIdentical(true, true);
            M.UnifyNormals();
            M.Compact();

            _polyMesh = new PolyMesh(M, constrains);
        }

        public event EventHandler<EventArgs> Progress;

        #region Gradient-Base-Solver

        public bool GradientBaseSolver(double tolerance, int iteration, double planarity, double stiffness, double edgeLength, double angleForce, out string message)
        {
            
            // _initialState is both the start point and the reference that the stiffness term
            // compares against.
            _initialState = _polyMesh.FillVector();
            _numVariables = _initialState.Length;

            // Reads the active Rhino document's tolerance, so a document must be open.
            var modelTolerance = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;

            var x = new double[_numVariables];
            _initialState.CopyTo(x, 0);

            Func<double[], double> obj;

            // The edge-length term is added only when its weight is positive.
            if (edgeLength > 0)
            {
                obj = v => planarity * _polyMesh.Planarity3(v, angleForce)
                          + stiffness * (Helpers.Quad(Helpers.Subtract(_initialState, v)))
                          + edgeLength * _polyMesh.EdgeLength(v);
            }
            else
            {
                obj = v => planarity * _polyMesh.Planarity3(v, angleForce)
                                     + stiffness * (Helpers.Quad(Helpers.Subtract(_initialState, v)));
            }
            
            var valu = obj(_initialState);

            var forwardDifferences = new FiniteDifferences(_numVariables, obj, h: modelTolerance / 2);
            

            // The gradient tolerance grows with the variable count, and the function tolerance is
            // tolerance squared; 0.001 with 500 variables gives 0.5 and 0.000001.
            var bfgs = new BoundedBroydenFletcherGoldfarbShanno(_numVariables, obj, forwardDifferences.Gradient)
            {
                GradientTolerance = tolerance * _numVariables,
                FunctionTolerance = tolerance * tolerance,
                MaxIterations = iteration
            };
            


            bfgs.Minimize(x);
            // M is updated with the solution whatever the status, so a failed run still changes
            // it.
            _polyMesh.UpdateMesh(M, bfgs.Solution);

            if (bfgs.Status == BoundedBroydenFletcherGoldfarbShannoStatus.FunctionConvergence)
            {
                message = $"Function converged after {bfgs.Iterations} iterations";
                return true;
            }

            if (bfgs.Status == BoundedBroydenFletcherGoldfarbShannoStatus.GradientConvergence)
            {
                message = $"Gradient converged after {bfgs.Iterations} iterations";
                return true;
            }

            if (bfgs.Status == BoundedBroydenFletcherGoldfarbShannoStatus.MaximumIterations)
            {
                message = "Maximum number of iteration have been reached";
                return false;
            }

            // A Stop status that used up exactly the iteration budget is reported as reaching the
            // limit.
            if (bfgs.Status == BoundedBroydenFletcherGoldfarbShannoStatus.Stop)
            {
                if (bfgs.Iterations == iteration) message = "Maximum number of iteration have been reached";
                else message = $"Unknown error after {bfgs.Iterations} iterations.";
                return false;
            }

            message = $"Optimization faild after {bfgs.Iterations} iterations.";
            return false;

        }

        #endregion

        #region Froce-Based-Solver

        /// <summary>
        /// Runs until MaxIteration passes or the largest point move falls to tolerance or below. It
        /// returns true only when the move test ended the loop, so stopping on the last allowed
        /// iteration still returns false.
        /// </summary>
        public bool ForceBasedSolver(double tolerance, int MaxIteration, double planarity, double stiffness, double coolingFactor, double edgeForce)
        {
            int vCount = M.Vertices.Count;
            var forcePlanarity = new Vector3d[vCount];
            var forceStiffness = new Vector3d[vCount];
            int eCount = M.TopologyEdges.Count;
            var forceEdge = new Vector3d[eCount];

            int i = 0;
            double maxDelta = double.PositiveInfinity;

            while (i < MaxIteration && maxDelta > tolerance)
            {
                var faces = M.GetNgonAndFacesEnumerable().ToList();
                forcePlanarity = new Vector3d[vCount];
                forceStiffness = new Vector3d[vCount];
                forceEdge = new Vector3d[eCount];

                // Fits a plane to each polygon's constraint points and pushes every point farther
                // than the model tolerance back toward it; a point 0.3 above with planarity 2 gets
                // 0.6 along minus the normal. Forces from several polygons add up.
                foreach (var poly in _polyMesh.Polygons.Values)
                {
                    var n = poly.Count;
                    Plane pln;
                    Plane.FitPlaneToPoints(poly.Select(meshIndex => _polyMesh.Constrains[meshIndex].MeshPoint).ToArray(), out pln);

                    foreach (var meshIndex in poly)
                    {
                        var distanceToPlane = pln.DistanceTo(_polyMesh.Constrains[meshIndex].MeshPoint);

                        if(Math.Abs(distanceToPlane) > RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)
                            forcePlanarity[_polyMesh.MeshToPoly[meshIndex]] += -distanceToPlane * pln.Normal * planarity;
                    }
                }

                // M's vertices are written only after the loop, so the stiffness force pulls each
                // point toward its vertex position at the start of this method. The force is
                // assigned, not summed.
                foreach (var constrain in _polyMesh.Constrains.Values)
                {

                 forceStiffness[_polyMesh.MeshToPoly[constrain.MeshIndex]]
                      = (new Point3d(M.Vertices[constrain.MeshIndex]) - _polyMesh.Constrains[constrain.MeshIndex].MeshPoint) * stiffness;
                    
                   
                }

                maxDelta = 0;
                for (var j = 0; j < vCount; j++)
                {
                    var delta = (forcePlanarity[j] + forceStiffness[j] + forceEdge[j]) * coolingFactor;
                    // Each constrain projects the step onto its own line or plane, so the real
                    // move, which is what is measured, can be shorter than delta.
                    var c = _polyMesh.Constrains[_polyMesh.PolyToMesh[j]];
                    var p = c.MeshPoint;
                    c.Translate(delta);
                    maxDelta = Math.Max(maxDelta, p.DistanceTo(c.MeshPoint));
                }
                i++;

                Progress?.Invoke(this, new EventArgs());
            }

            // Constraint points are held in double precision and cast to float for the mesh.
            foreach (var constrain in _polyMesh.Constrains.Values)
            {
                M.Vertices[constrain.MeshIndex] = new Point3f((float)constrain.MeshPoint.X, (float)constrain.MeshPoint.Y, (float)constrain.MeshPoint.Z);
            }


            return i < MaxIteration;
        }

        #endregion

     
    }
}
