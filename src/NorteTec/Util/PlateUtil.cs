using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SkyCivAPI.Models;
using NorteTec.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace NorteTec.Util
{
  public class PlateUtil
  {
    /// <summary>
    /// Names are split on commas, trimmed and matched to nodes in order; a name missing from nodes
    /// is left out.
    /// </summary>
    public static bool IsPlatePointsInSamePlane(string plateNodesStr, List<Node> nodes)
    {
      var plateNodeNames = plateNodesStr.Split(',');
      List<Node> plateNodesList = new List<Node>();
      foreach(var plateNode in plateNodeNames)
      {
        var currentNode = nodes.Where(x => x.name == plateNode.Trim()).FirstOrDefault();
        if (currentNode != null)
          plateNodesList.Add(currentNode);
      }
      if (plateNodesList.Count > 3)
      {

        // Each point from the fourth on is tested against the plane of the three points before it,
        // so the result depends on point order; three points in a line give no plane and are
        // passed over.
        for (int i = 0; i + 3 < plateNodesList.Count; i++)
        {
          Node p1 = plateNodesList[i];
          Node p2 = plateNodesList[i + 1];
          Node p3 = plateNodesList[i + 2];

          Node p4 = plateNodesList[i + 3];

          Plane3D plane;
          try
          {
            plane = new Plane3D(p1, p2, p3);
          }
          catch (ArgumentException)
          {
            continue;
          }
          bool doContain = plane.Contains(p4);
          if (!doContain)
            return false;
        }
        return true;
      }
      else
      {
        return true;
      }
    }
    
  }

  class Vector3D
  {
    public double X { get; }
    public double Y { get; }
    public double Z { get; }

    public double Magnitude => Math.Sqrt(X * X + Y * Y + Z * Z);

    public Vector3D(Node p1, Node p2)
      : this(p2.X - p1.X, p2.Y - p1.Y, p2.Z - p1.Z)
    { }

    public Vector3D(double x, double y, double z)
    {
      X = x; Y = y; Z = z;
    }

    public static Vector3D CrossProduct(Vector3D left, Vector3D right)
    {
      var x = 0d;
      var y = 0d;
      var z = 0d;

      x = left.Y * right.Z - left.Z * right.Y;
      y = left.Z * right.X - left.X * right.Z;
      z = left.X * right.Y - left.Y * right.X;

      return new Vector3D(x, y, z);
    }

    public static double DotProduct(Vector3D left, Vector3D right)
    {
      return left.X * right.X + left.Y * right.Y + left.Z * right.Z;
    }
  }
  class Plane3D
  {
    private const double TOLERANCE = 1E-3;
    readonly double independentTerm;
    public Vector3D Normal { get; }

    public Plane3D(Node p1, Node p2, Node p3)
    {
      Normal = Vector3D.CrossProduct(new Vector3D(p1, p2), new Vector3D(p1, p3));

      // Three collinear consecutive points throw here.
      if (Normal.Magnitude < TOLERANCE)
        throw new ArgumentException("Specified points do not define a valid plane.");
      Normal = new Vector3D(Normal.X / Normal.Magnitude, Normal.Y / Normal.Magnitude, Normal.Z / Normal.Magnitude);

      independentTerm = -(Normal.X * p1.X + Normal.Y * p1.Y + Normal.Z * p1.Z);
    }

    public bool Contains(Node p)
    {
      // Normal is unit length, so the tolerance bounds the distance from the plane.
      return Math.Abs(Normal.X * p.X + Normal.Y * p.Y + Normal.Z * p.Z + independentTerm) < TOLERANCE;
    }
  }
}
