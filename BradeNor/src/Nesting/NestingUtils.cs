/*
 * Supplies 2D vector helpers for nesting: cross-product signs, angles, side tests and in-place
 * reversal. AnchoredVector and EdgePair use the side test IsOnRightSide to decide which edge
 * vectors a transition keeps. Circulator<T> walks a shared List<T> as a ring, wrapping its index
 * on every move and on removal, and its operators return moved copies.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace BradeNor.Nesting
{
    public enum Anchor
    {
        Start,
        End,
        Mid
    }
    public struct AnchoredVector
    {
        public Vector2d Vector;
        public Anchor Anchor;
        public AnchoredVector(Anchor anchor, Vector2d vector)
        {
            Anchor = anchor;
            Vector = vector;
        }
        /// <summary>
        /// Returns one, both or neither of the vectors. Colinear vectors return both. Otherwise
        /// only Start-anchored vectors can come out, and only when b lies to the right of a. The
        /// exception is two Start vectors, which always return one: a if b is to the right, else b.
        /// </summary>
        public static IEnumerable<AnchoredVector> GetTransitions(AnchoredVector a, AnchoredVector b)
        {
            var checkSide = a.Vector.IsOnRightSide(b.Vector);

            if (checkSide == 0) { yield return a; yield return b; }
            else if (a.Anchor == Anchor.Start)
            {
                if (b.Anchor == Anchor.Start)
                {
                    if (checkSide > 0)
                        yield return a;
                    else
                        yield return b;
                }
                else if (checkSide > 0)
                    yield return a;
            }
            else if (b.Anchor == Anchor.Start)
            {
                if (checkSide > 0)
                    yield return b;
            }
        }
    }

    public static class ExtensionMethods
    {
        public static Orientation GetOrientation(this Vector2d v1, Vector2d v2)
        {
            double result = Determinent(v1, v2);
            if (result > 0)
                return Orientation.CounterClockWise;
            if (result < 0)
                return Orientation.ClockWise;
            return Orientation.Colinear;
        }

        /// <summary>
        /// This is the 2D cross product, which is positive when v2 turns counterclockwise from v1;
        /// for example, (1,0) and (0,1) give 1.
        /// </summary>
        public static double Determinent(this Vector2d v1, Vector2d v2) => v1.X * v2.Y - v1.Y * v2.X;

        public static Vector2d MakeVactor(this Point2d p1, Point2d p2) => new Vector2d(p2.X - p1.X, p2.Y - p1.Y);


        /// <summary>
        /// Asin only returns values from -π/2 to π/2, so the sign gives the turn direction but a
        /// 135° angle comes back as π/4; zero-length vectors give NaN.
        /// </summary>
        public static double Angle(this Vector2d v1, Vector2d v2) => Math.Asin(Determinent(v1, v2) / (v1.Length * v2.Length));

        /// <summary>
        /// Acos measures 0 to π from the x axis, and a negative Y mirrors that to 2π minus it, so
        /// (0,-1) gives 3π/2 and results lie in [0, 2π).
        /// </summary>
        public static double AngleX(this Vector2d v)
        {
            double result = Math.Acos(v.X / v.Length);

            if (v.Y < 0) return Math.PI * 2 - result;
            return result;
        }

        /// <summary>
        /// The vector is taken by ref, so the caller's own variable is negated in place.
        /// </summary>
        public static void Reverse(this ref Vector2d v)
        {
            v.X = -v.X;
            v.Y = -v.Y;
        }

        public static Point2d Translate(this Point2d p, Vector2d vec) => new Point2d(p.X + vec.X, p.Y + vec.Y);




        /// <summary>
        /// Returns the negated cross product, which is positive when vector2 is clockwise from
        /// vector1: (1,0) then (0,-1) gives 0*0 - 1*(-1) = 1.
        /// </summary>
        public static double IsOnRightSide(this Vector2d vector1, Vector2d vector2)
        {
            return vector1.Y * vector2.X - vector1.X * vector2.Y;
        }

        /// <summary>
        /// True only when w lies strictly counterclockwise of v1 and v2 lies strictly
        /// counterclockwise of w. For v1=(1,0), v2=(0,1) and w=(1,1), both terms are 1. A w
        /// colinear with either bound fails.
        /// </summary>
        public static bool IsInBetween(this Vector2d w, Vector2d v1, Vector2d v2)
        {
            return (-w.X * v1.Y + w.Y * v1.X) > 0 && (w.X * v2.Y - w.Y * v2.X) > 0;
        }
    }

    public struct EdgePair
    {
        Vector2d A1, A2, B1, B2;



        public EdgePair(Vector2d a1, Vector2d a2, Vector2d b1, Vector2d b2)
        {
            A1 = a1;
            A2 = a2;
            B1 = b1;
            B2 = b2;
        }

        public bool IsValid(Vector2d vector)
        {
            return false;
        }

        /// <summary>
        /// First yields B2 when B2 is left of or along A2, otherwise A2. It then yields A2 again if
        /// B1 is not left of A2, and B2 again if B2 is not left of A1, so one to three vectors come
        /// out, possibly repeated.
        /// </summary>
        public IEnumerable<Vector2d> GetTransitions()
        {
            var test = A2.IsOnRightSide(B2);
            if (test <= 0)
            {
                yield return B2;
            }
            else if (test >= 0)
            {
                yield return A2;
            }

            if (A2.IsOnRightSide(B1) >= 0)
            {
                yield return A2;
            }

            if (A1.IsOnRightSide(B2) >= 0)
            {
                yield return B2;
            }
        }
    }

    /// <summary>
    /// Holds the caller's list reference rather than a copy, so Count and Current follow outside
    /// edits, and clones share the same list and its removals.
    /// </summary>
    class Circulator<T>
    {
        List<T> _container;

        public int Count => _container.Count;
        int pos;

        public int Position
        {
            get { return pos; }
            set { pos = value % Count; }
        }

        /// <summary>
        /// The start index is wrapped by Count, so an empty list makes the modulo throw
        /// DivideByZeroException.
        /// </summary>
        public Circulator(List<T> container, int currentPosition = 0)
        {
            _container = container;
            pos = currentPosition % Count;
        }

        public Circulator(Circulator<T> toClone)
        {
            _container = toClone._container;
            pos = toClone.pos;
        }

        public T Current => _container[pos];
        public void MoveNext()
        {
            pos++;
            if (pos == Count)
                pos = 0;
        }
        public void MovePrevious()
        {
            pos--;
            if (pos < 0)
                pos = Count - 1;
        }

        /// <summary>
        /// Normalises any offset, including negative ones: with Count 5, position 1 and Shift(-3),
        /// pos becomes -2, then -2 % 5 stays -2, and adding 5 gives 3.
        /// </summary>
        public void Shift(int i)
        {
            if (Count == 0)
                throw new Exception("List is empty");
            pos += i;
            pos %= Count;
            if (pos < 0) pos += Count;
        }

        /// <summary>
        /// After RemoveAt the following item slides into pos, so the position now names it, while
        /// removing the last item wraps pos to 0. An emptied list leaves pos 0 with no Current.
        /// </summary>
        public void RemoveItem()
        {
            var count = _container.Count;
            _container.RemoveAt(pos);
            if (count - 1 == pos)
                pos = 0;
        }


        /// <summary>
        /// Steps a copy and leaves the operand untouched; c++ then rebinds c to that copy.
        /// </summary>
        public static Circulator<T> operator ++(Circulator<T> cir)
        {
            Circulator<T> result = new Circulator<T>(cir);
            result.MoveNext();
            return result;
        }

        public static Circulator<T> operator --(Circulator<T> cir)
        {
            Circulator<T> result = new Circulator<T>(cir);
            result.MovePrevious();
            return result;
        }

        /// <summary>
        /// Compares positions only, not lists, so circulators over different lists at the same
        /// index are equal, and a null operand throws.
        /// </summary>
        public static bool operator ==(Circulator<T> cir1, Circulator<T> cir2)
        {
            return cir1.pos == cir2.pos;
        }

        public static bool operator !=(Circulator<T> cir1, Circulator<T> cir2)
        {
            return cir1.pos != cir2.pos;
        }
        public static bool operator ==(Circulator<T> cir1, int pos)
        {
            return cir1.pos == pos;
        }

        public static bool operator !=(Circulator<T> cir1, int pos)
        {
            return cir1.pos != pos;
        }

        public static Circulator<T> operator +(Circulator<T> cir, int i)
        {
            Circulator<T> result = new Circulator<T>(cir);
            result.Shift(i);
            return result;
        }

        /// <summary>
        /// Shifts a copy by -i, so wrapping follows the same rules as Shift.
        /// </summary>
        public static Circulator<T> operator -(Circulator<T> cir, int i)
        {
            Circulator<T> result = new Circulator<T>(cir);
            result.Shift(-i);
            return result;
        }

        /// <summary>
        /// Lets a circulator stand wherever a T is expected by reading Current.
        /// </summary>
        public static implicit operator T(Circulator<T> cir)
        {
            return cir.Current;
        }
    }
}
