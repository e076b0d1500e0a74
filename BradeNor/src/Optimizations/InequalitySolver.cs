/*
 * Searches for variables at which every inequality function is negative, using repeated gradient
 * steps. Solve stores the start vector, then calls NextIteration until MaxIteration is reached,
 * Converged reports all values below zero, or a step moves the variables by no more than 1e-5.
 * Each iteration takes a numerical gradient of every violated function, shrinks it by
 * backtracking, sums the results and moves against half the sum. The fields currentVariables,
 * previousVariables and currentValues are shared state, so NextIteration relies on Solve having
 * set them.
 */
using Accord.Math.Differentiation;
using System;
using System.Linq;

namespace BradeNor.Optimizations
{
    public abstract class InequalitySolver
    {
        protected InequalitySolver(int maxiteration)
        {
            MaxIteration = maxiteration;
        }

        public abstract Func<double[], double>[] Inequalities { get; }

        int iteration;

        public int Iteration
        {
            get { return iteration; }
        }

        public readonly int MaxIteration;

        private double[] previousVariables;
        private double[] currentValues;
        private double[] currentVariables;

        /// <summary>
        /// Backtracking: tries x minus scale times g, halving scale while f there still exceeds the
        /// current value y and scale is above 1e-5. The factor returned is half the last one tried,
        /// so if the full step already lowers f, the gradient comes back multiplied by 0.5.
        /// </summary>
        private double[] Scale(double[] g, Func<double[], double> f, double y)
        {
            //Backthrack
            double scale = 1;
            double neg;
            do
            {

                var x = Helpers.Subtract(currentVariables, Scale(g, scale));

                neg = f(x) - y;
                scale /= 2;
            } while (neg > 0 && scale > 1e-5);


            return Scale(g, scale);
        }
        /// <summary>
        /// Progress to next iteration
        /// </summary>
        public virtual void NextIteration()
        {

            double[] sumGradient = new double[currentVariables.Length];
            for (int i = 0; i < Inequalities.Length; i++)
            {

                var function = Inequalities[i];

                double value = function(currentVariables);

                currentValues[i] = value;



                // Only violated inequalities push the variables. If none is positive, sumGradient
                // stays zero, the step is zero and Solve stops on its step-length test.
                if (value > 0)
                {


                    var gradient = new FiniteDifferences(currentVariables.Length, function).Gradient(currentVariables);
                    sumGradient = Add(sumGradient, Scale(gradient, function, value));

                }

            }
            double k = 0.5;

            // Copied before the step so that Solve can measure how far this iteration moved.
            previousVariables = new double[CurrentVariables.Length];

            Array.Copy(CurrentVariables, previousVariables, CurrentVariables.Length);

            currentVariables = Helpers.Subtract(currentVariables, Scale(sumGradient, k));

            // Values are evaluated again at the new point, so Converged judges the variables after
            // the step.
            currentValues = updateValues(currentVariables);

        }
        public double[] CurrentValues
        {
            get
            {
                return currentValues;

            }
        }
        public double[] CurrentVariables
        {
            get
            {
                return currentVariables;
            }
        }


        /// <summary>
        /// This is a strict test: a value of exactly zero does not count as converged.
        /// </summary>
        public virtual bool Converged()
        {
            return CurrentValues.All(v => v < 0);
        }
        private double[] updateValues(double[] x)
        {

            double[] results = new double[Inequalities.Length];

            for (int i = 0; i < Inequalities.Length; i++)
            {
                results[i] = Inequalities[i](x);

            }

            return results;
        }
        private double[] Add(double[] a, double[] b)
        {
            double[] result = new double[a.Length];

            for (int i = 0; i < a.Length; i++)
            {
                result[i] = a[i] + b[i];
            }

            return result;
        }

        private double[] Scale(double[] a, double s)
        {
            double[] result = new double[a.Length];

            for (int i = 0; i < a.Length; i++)
            {
                result[i] = a[i] * s;
            }

            return result;
        }
        private double Magnitude(double[] a)
        {
            return Math.Sqrt(Helpers.Quad(a));
        }


        /// <summary>
        /// The loop is do-while, so at least one step is taken even from a point that already
        /// satisfies every inequality. currentValues is allocated first because NextIteration
        /// writes into it by index.
        /// </summary>
        public virtual void Solve(double[] x)
        {
            currentVariables = x;
            iteration = 0;
            currentValues = new double[Inequalities.Length];
            do
            {
                NextIteration();

                iteration++;
            } while (iteration < MaxIteration && !Converged() && Magnitude(Helpers.Subtract(currentVariables, previousVariables)) > 1e-5);

        }
    }
}
