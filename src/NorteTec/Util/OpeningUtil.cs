/*
 * Brings an opening's points into the plane of a wall. GetCenterlinesPoints finds a coordinate
 * that all wall points share within 1e-6, checking Y, then X, then Z. If some opening points
 * already lie in that plane, those points are returned. Otherwise, each distinct pair of the other
 * two coordinates is combined with the wall's shared value. When the wall points share no
 * coordinate, the result is empty.
 */
using Autodesk.Revit.DB;
using NorteTec.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorteTec.Util
{
  public class OpeningUtil
  {
    /// <summary>
    /// wall_points must hold at least one point, because indexing element 0 of an empty array
    /// throws; openingPoints may be empty, which gives an empty result.
    /// </summary>
    public static List<XYZ> GetCenterlinesPoints(List<XYZ> wall_points, List<XYZ> openingPoints)
    {
      XYZ first_point = wall_points.ToArray()[0];
      double firstX = first_point.X;
      double firstY = first_point.Y;
      double firstZ = first_point.Z;

      bool isSameX = true;
      bool isSameY = true;
      bool isSameZ = true;

      for (int i = 1; i < wall_points.Count; i++)
      {
        // Coordinates within a rounding error of the first point's count as the same.
        if (Math.Abs(wall_points[i].X - firstX) > 1e-6)
        {
          isSameX = false;
        }
        if (Math.Abs(wall_points[i].Y - firstY) > 1e-6)
        {
          isSameY = false;
        }
        if (Math.Abs(wall_points[i].Z - firstZ) > 1e-6)
        {
          isSameZ = false;
        }
      }
      // Writes the three flags to the console, for example "True,False,False" for a wall that lies
      // in a constant-Y plane.
      Console.WriteLine(isSameX.ToString() +"," + isSameY.ToString()+","+ isSameZ.ToString());
      List<XYZ> centeredPoints = new List<XYZ>();
      if (isSameY){
        // x-z constant
        List<XYZ> sameY = openingPoints.Where(p => Math.Abs(p.Y - firstY) < 1e-6).ToList();
        // When any opening point already lies in the wall plane, only those points are kept and
        // the others are dropped. Example: for a wall at Y=2 and openings (0,1,0), (0,3,0) and
        // (1,1,0), none lies at Y=2, so grouping gives (0,2,0) and (1,2,0).
        if (sameY.Count==0)
        {
          // calculate 
          IEnumerable<IGrouping<(double X, double Z), XYZ>> pointGroups = openingPoints.GroupBy(x => (x.X, x.Z));
          // The grouping compares exact (X, Z) values, so points differing only in Y collapse into
          // one, ordered by first appearance; values that differ by rounding stay separate.
          foreach (IGrouping<(double X, double Z), XYZ> xZ in pointGroups)
          {
            centeredPoints.Add(new XYZ(xZ.Key.X, wall_points[0].Y, xZ.Key.Z));
          }
        } else
        {
          centeredPoints = sameY;
        }
      }
      // Only the first constant axis is used, so points on a line along one axis are projected once.
      else if (isSameX)
      {
        List<XYZ> sameX = openingPoints.Where(p => Math.Abs(p.X - firstX) < 1e-6).ToList();
        if (sameX.Count == 0)
        {
          // calculate 
          IEnumerable<IGrouping<(double Y, double Z), XYZ>> pointGroups = openingPoints.GroupBy(x => (x.Y, x.Z));
          foreach (IGrouping<(double Y, double Z), XYZ> yZ in pointGroups)
          {
            centeredPoints.Add(new XYZ(wall_points[0].X, yZ.Key.Y, yZ.Key.Z));
          }
        }
        else
        {
          centeredPoints = sameX;
        }
      }
      else if (isSameZ)
      {
        // X-Y constant
        List<XYZ> sameZ = openingPoints.Where(p => Math.Abs(p.Z - firstZ) < 1e-6).ToList();
        if (sameZ.Count == 0)
        {
          // calculate 
          IEnumerable<IGrouping<(double X, double Y), XYZ>> pointGroups = openingPoints.GroupBy(x => (x.X, x.Y));
          foreach (IGrouping<(double X, double Y), XYZ> xy in pointGroups)
          {
            centeredPoints.Add(new XYZ(xy.Key.X, xy.Key.Y, wall_points[0].Z));
          }
        }
        else
        {
          centeredPoints = sameZ;
        }
      }

      // The result is empty when no axis is shared or openingPoints is empty.
      return centeredPoints;
    }
  }
}
