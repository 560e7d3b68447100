/*
 * Converts member end offsets between SkyCiv's six offset values (Ax, Ay, Az, Bx, By, Bz) and
 * Revit column and beam parameters, in both directions. ApplyOffsets parses the offsets from
 * strings, scales them by unit_factor_distance and writes them onto the Revit element.
 * ExtractOffsets reads the same parameters back, scales them and fills the caller's ref variables.
 * For columns, both methods look up the section width (key "width", then "TFw", then "b") and
 * shift the justification values by half of it. For Independent columns and for beams, extraction
 * with the reciprocal factor reverses the sign changes and half-width shifts that ApplyOffsets
 * makes.
 */
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using SkyCivAPI.Models;
using NorteTec.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;

namespace NorteTec.Util
{
  /// <summary>
  /// Stateless helper; the two static methods share only the parameter mapping and the width lookup
  /// order, not any fields.
  /// </summary>
  public class OffsetUtil
  {
    /// <summary>
    /// Apply the offset of Skyciv's member to Revit's member object.
    /// </summary>
    public static void ApplyOffsets(Autodesk.Revit.DB.Document doc, dynamic settings, double unit_factor_distance, Autodesk.Revit.DB.Element element, dynamic section, StructuralType sType, MemberOffsets memberOffsets)
    {
      // Holds the section width in the section's own units; it stays 0 when no width is found.
      double distance = 0.0;
      double offset_Ax=0.0, offset_Ay=0.0, offset_Az = 0.0;
      double offset_Bx=0.0, offset_By=0.0, offset_Bz = 0.0;

      // TryParse leaves 0.0 for a null, empty or non-numeric string, so such an offset is applied
      // as no offset; invariant culture means a dot decimal separator parses whatever the
      // machine's locale.
      double.TryParse(memberOffsets.Offset_Ax, NumberStyles.Float, CultureInfo.InvariantCulture, out offset_Ax);
      double.TryParse(memberOffsets.Offset_Ay, NumberStyles.Float, CultureInfo.InvariantCulture, out offset_Ay);
      double.TryParse(memberOffsets.Offset_Az, NumberStyles.Float, CultureInfo.InvariantCulture, out offset_Az);
      double.TryParse(memberOffsets.Offset_Bx, NumberStyles.Float, CultureInfo.InvariantCulture, out offset_Bx);
      double.TryParse(memberOffsets.Offset_By, NumberStyles.Float, CultureInfo.InvariantCulture, out offset_By);
      double.TryParse(memberOffsets.Offset_Bz, NumberStyles.Float, CultureInfo.InvariantCulture, out offset_Bz);

      switch (sType)
      {
        case StructuralType.Column:
          // attach type => independent
          element.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.COLUMN_ATTACHMENT_JUSTIFICATION).SetValueString("Independent");
          
          // Independent is the attachment value for which ExtractOffsets reads the per-end
          // location and tag parameters, so both methods use the same four parameters for this
          // case.
          if (element.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.COLUMN_LOCATION_MARK) != null)
          {
            // vertical ofsfet ya
            element.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.COLUMN_LOCATION_MARK).Set(offset_Ay * unit_factor_distance);
            
            // vertical offset yb
            element.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.COLUMN_TOP_LEVEL_MARK).Set(offset_By * unit_factor_distance);
          } else
          {
            // Fallback for elements without the location mark: only Ay is written, as the base
            // offset, and By is not written anywhere.
            element.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.COLUMN_BASE_OFFSET).Set(offset_Ay * unit_factor_distance);
          }

          // end offset ZA
          if (element.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.COLUMN_TOP_OFFSET_FROM_TAG) != null)
          {
            // Az is negated before writing: with Az "0.2" and a factor of 3.28 the tag offset
            // becomes -0.656, and ExtractOffsets negates the read value back.
            element.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.COLUMN_TOP_OFFSET_FROM_TAG).Set((offset_Az * unit_factor_distance) * -1);

            // end offset ZB
            element.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.COLUMN_BASE_OFFSET_FROM_TAG).Set((offset_Bz * unit_factor_distance) * -1);
          } else
          {
            // Fallback without the tag parameter: only Az is written, negated the same way, as the
            // top offset; Bz is not written.
            element.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.COLUMN_TOP_OFFSET).Set((offset_Az * unit_factor_distance) * -1);
          }

          // get the family types dimensions
          distance = 0.0;
          // The width comes from the first polygon's dimensions. If section is null or none of the
          // three keys is present, distance stays 0 and the justification below gets no half-width
          // shift.
          if (section != null)
          {
            JObject dim = section["aux"]["polygons"][0]["dimensions"];
            if (dim != null)
            {
              if (dim.ContainsKey("width"))
              {
                JToken value = dim["width"];
                // Each dimension entry is an object whose "value" member holds the number.
                distance = (double)value["value"];
              } else if (dim.ContainsKey("TFw"))
              {
                JToken value = dim["TFw"];
                distance = (double)value["value"];
              } else if (dim.ContainsKey("b"))
              {
                JToken value = dim["b"];
                distance = (double)value["value"];
              }
            }
          }

          // SkyCiv's Ax maps to the X justification and Bx to the Y justification; ExtractOffsets
          // uses the same pairing.
          Autodesk.Revit.DB.Parameter anchorHorizontalParam = element.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.STRUCTURAL_ANALYTICAL_MODEL_JUSTIFICATION_X);
          Autodesk.Revit.DB.Parameter anchorVerticalParam = element.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.STRUCTURAL_ANALYTICAL_MODEL_JUSTIFICATION_Y);
          double anchorHorizontalOffset = 0.0;
          double anchorVerticalOffset = 0.0;

          if (anchorHorizontalParam != null)
          {
            // Only non-zero offsets are written; with Ax of 0 the element keeps its existing X
            // justification.
            if (offset_Ax != 0.0)
            {
              // Example with a factor of 1: Ax 0.3 and width 0.2 give 0.3 - 0.1 = 0.2.
              anchorHorizontalOffset = offset_Ax - 0.5 * distance;
              anchorHorizontalOffset *= unit_factor_distance;

              anchorHorizontalParam.Set(anchorHorizontalOffset);
            }
          }
          if (anchorVerticalParam != null)
          {
            if (offset_Bx != 0.0)
            {
              // Unlike X, the Y value is negated after the shift: Bx 0.3, width 0.2 and a factor
              // of 1 give -(0.3 - 0.1) = -0.2.
              anchorVerticalOffset = offset_Bx - 0.5 * distance;
              anchorVerticalOffset *= -1.0 * unit_factor_distance;
              element.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.STRUCTURAL_ANALYTICAL_MODEL_JUSTIFICATION_Y).Set(anchorVerticalOffset);
            }
          }

          break;

        // Beams use only Ax and Bx: Bx sets the start (END0) elevation and Ax sets the end (END1)
        // elevation. The Y and Z offsets are not written for beams.
        case StructuralType.Beam:
          Autodesk.Revit.DB.Parameter startOffsetParam = element.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.STRUCTURAL_BEAM_END0_ELEVATION);
          Autodesk.Revit.DB.Parameter endOffsetParam = element.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.STRUCTURAL_BEAM_END1_ELEVATION);
          if (startOffsetParam != null)
          {
            startOffsetParam.Set(offset_Bx * unit_factor_distance);
          }

          if (endOffsetParam != null)
          {
            endOffsetParam.Set(offset_Ax * unit_factor_distance);
          }
          break;
      }
    }

    /// <summary>
    /// Extract the offset of Revit's member to SkyCiv's.
    /// Set Offset_Ax, Offset_Ay, Offset_Az, Offset_Bx, Offset_By, Offset_Bz
    /// </summary>

    public static void ExtractOffsets(double unit_factor_distance, Autodesk.Revit.DB.Element element, ref KeyValuePair<string, Section> kv, StructuralType sType, ref double offset_Ay, ref double offset_By, ref double offset_Ax, ref double offset_Bx, ref double offset_Az, ref double offset_Bz)
    {
      // Each ref offset is assigned only when its parameter exists and, for columns, the matching
      // attachment case applies; otherwise it keeps the value the caller passed in.
      double distance = 0.0;

      switch (sType)
      {
        case StructuralType.Column:
          // attach type
          Autodesk.Revit.DB.Parameter attachType = element.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.COLUMN_ATTACHMENT_JUSTIFICATION);
          // The attachment is compared by its display string, so nothing vertical or end-related
          // is set when the text is neither exactly "Uniform" nor exactly "Independent".
          if (attachType != null)
          {
            string attachTypeValue = attachType.AsValueString();
            if ("Uniform".Equals(attachTypeValue))
            {
              // vertical Ay=By
              Autodesk.Revit.DB.Parameter verticalOffsetA = element.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.COLUMN_BASE_OFFSET);
              if (verticalOffsetA != null)
              {
                // In the Uniform case one base offset supplies both ends, so Ay and By get the
                // same value.
                distance = verticalOffsetA.AsDouble();
                distance *= unit_factor_distance;
                offset_Ay = distance;
                offset_By = distance;
              }

              // end Az=Bz
              Autodesk.Revit.DB.Parameter endOffsetA = element.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.COLUMN_TOP_OFFSET);
              if (endOffsetA != null)
              {
                distance = endOffsetA.AsDouble();
                distance *= unit_factor_distance;
                // The Uniform top offset is copied to Az and Bz without the negation used for the
                // Independent tag offsets.
                offset_Az = 1.0 * distance;
                offset_Bz = 1.0 * distance;
              }

            } else if ("Independent".Equals(attachTypeValue))
            {

              // vertical Ay
              Autodesk.Revit.DB.Parameter verticalOffsetA = element.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.COLUMN_LOCATION_MARK);
              if (verticalOffsetA != null)
              {
                distance = verticalOffsetA.AsDouble();
                distance *= unit_factor_distance;
                offset_Ay = distance;
              }

              // vertical By
              Autodesk.Revit.DB.Parameter verticalOffsetB = element.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.COLUMN_TOP_LEVEL_MARK);
              if (verticalOffsetB != null)
              {
                distance = verticalOffsetB.AsDouble();
                distance *= unit_factor_distance;
                offset_By = distance;
              }

              // end Az
              Autodesk.Revit.DB.Parameter endOffsetA = element.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.COLUMN_TOP_OFFSET_FROM_TAG);
              if (endOffsetA != null)
              {
                distance = endOffsetA.AsDouble();
                distance *= unit_factor_distance;
                // Negation reverses ApplyOffsets: a stored -0.656 with a factor of 1/3.28 gives Az
                // = 0.2.
                offset_Az = -1.0 * distance;
              }

              // end Bz
              Autodesk.Revit.DB.Parameter endOffsetB = element.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.COLUMN_BASE_OFFSET_FROM_TAG);
              if (endOffsetB != null)
              {
                distance = endOffsetB.AsDouble();
                distance *= unit_factor_distance;
                offset_Bz = -1.0 * distance;
              }
            }
          }

          Autodesk.Revit.DB.Parameter anchorHorizontalParam = element.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.STRUCTURAL_ANALYTICAL_MODEL_JUSTIFICATION_X);
          Autodesk.Revit.DB.Parameter anchorVerticalParam = element.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.STRUCTURAL_ANALYTICAL_MODEL_JUSTIFICATION_Y);
          double cl_x = 0.0;
          double cl_y = 0.0;

          // get the family types dimensions
          Section section =  kv.Value;
          double distance_x = 0.0;
          if (section != null)
          {
            // The width uses the same key order as ApplyOffsets, but read from the parsed Section
            // model. A null section, null sub item or missing keys leave it at 0.
            Dictionary<string, double> dim = section.SectionSubItem?.Dimensions;
            if (dim != null)
            {
              if (dim.ContainsKey("width"))
              {
                distance_x = dim["width"];
              }
              else if (dim.ContainsKey("TFw"))
              {
                distance_x = dim["TFw"];
              }
              else if (dim.ContainsKey("b"))
              {
                distance_x = dim["b"];
              }
            }
          }
          
          if (anchorHorizontalParam != null)
          {
              cl_x = anchorHorizontalParam.AsDouble();
              cl_x *= unit_factor_distance;
              // Adding half the width reverses ApplyOffsets: with a stored 0.2, a factor of 1 and
              // width 0.2, Ax becomes 0.2 + 0.1 = 0.3.
              cl_x = cl_x + (0.5 * distance_x);
              offset_Ax = cl_x;
          }
          if (anchorVerticalParam != null)
          {
              // Example with a factor of 1 and width 0.2: a stored -0.2 gives 0.1 - (-0.2) = 0.3.
              cl_y = anchorVerticalParam.AsDouble();
              // ApplyOffsets writes -(Bx - half width), so the scaled value is negated and the half
              // width added back.
              cl_y = 0.5 * distance_x - cl_y * unit_factor_distance;
              offset_Bx = cl_y;
          }
          break;
        // This mirrors ApplyOffsets' beam mapping: END0 gives Bx and END1 gives Ax.
        case StructuralType.Beam:
          Autodesk.Revit.DB.Parameter startOffset = element.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.STRUCTURAL_BEAM_END0_ELEVATION);
          if (startOffset != null)
          {
            distance = startOffset.AsDouble();
            distance *= unit_factor_distance;
            offset_Bx = distance;
          }

          Autodesk.Revit.DB.Parameter endOffset = element.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.STRUCTURAL_BEAM_END1_ELEVATION);
          if (endOffset != null)
          {
            distance = endOffset.AsDouble();
            distance *= unit_factor_distance;
            offset_Ax = distance;
          }

          break;
      }
    }
  }
}
