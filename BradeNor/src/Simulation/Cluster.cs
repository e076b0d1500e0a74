/*
 * Mirrors a CompositePart hierarchy as a tree of clusters: leaves carry a part key, inner nodes
 * use key -1 and a bare root uses -2. Setting a fitting direction shifts every descendant's
 * position by that vector. GetSuccessors lists the tree in post-order.
 */
using Rhino.Geometry;
using System.Collections.Generic;
using System.Linq;

namespace BradeNor.Simulation
{
    public class Cluster
    {
        public int Key;
        public List<Cluster> Children;

        public Vector3d FittingDirection
        {
            get { return _fittingDirection; }
            // Through this recursion, each descendant's Position gains the value once per set
            // while this cluster's own Position stays unchanged, so setting it again adds again.
            set
            {
                _fittingDirection = value;
                if (Children != null)
                {
                    foreach (var child in Children)
                    {
                        child.Position += value;
                        child.FittingDirection = value;
                    }
                }
            }
        }
        Vector3d _fittingDirection = Vector3d.Zero;

        public Vector3d Position = Vector3d.Zero;

        public Cluster()
        {
            Key = -2;
            Children = new List<Cluster>();
        }
        public Cluster(CompositePart part)
        {
            if (part.Children == null)
            {
                Key = part.Key;
                Children = null;
            }
            else
            {
                Key = -1;
                Children = part.Children.Nodes.Select(n => new Cluster(n.Value)).ToList();
            }
        }

        public void Reverse()
        {
            if (Children != null)
            {
                Children.Reverse();
                foreach (var child in Children)
                {
                    child.Reverse();
                }
            }
        }

        public void GetSuccessors(List<Cluster> clusters)
        {
            if (Children != null)
            {
                foreach (var child in Children)
                {
                    child.GetSuccessors(clusters);
                }
            }
            // Key -2 marks the default-constructed root, so it is left out, while leaves and inner
            // nodes are added after their children.
            if (Key > -2)
                clusters.Add(this);
        }
    }
}
