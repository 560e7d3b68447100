/*
 * Reads a structural model from JSON and picks out members by their direction. GroupByVector gets
 * each member's direction from its two end nodes through getVector. It keeps the ids whose
 * direction is close to a target vector, either per component or by angle, with AngleBetween,
 * areTwoVectorsParallel and GetValue doing the angle math over JSON arrays or double arrays.
 * GetColumnList separately walks the model's elements and uses GetColumnOrBeam and IsSame to mark
 * those whose endpoints differ only along the vertical axis. Main is a console driver that wraps a
 * file's model in an argument object with vector [0,0,1] and prints the matching ids.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.IO;


using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;

namespace NorteTec.Util
{
    public  class GroupingUtil
    {
        public static void Main( string[] args)
        {

            string path = @"D:\dev\code_repo\api\nuget\ConsoleApp1\model.json";

            var main = getJson(path);
            // The argument object is built as JSON text so the loaded model's serialized form sits
            // under "structure"; no "tol" is given, so GroupByVector uses its default angle
            // tolerance.
            dynamic str = "{\r\n                structure: " + main + ",unfiltered_ids: null,vector: [0,0,1] }";
            JObject mine = JObject.Parse( str );
            var group = GroupByVector(mine);
            group.ForEach(x =>{

                Console.Write(x);

            });

            Console.ReadLine();
        }

        /// <summary>
        /// Returns the parsed file as a dynamic JSON token; any read or parse failure is printed
        /// and yields null instead of throwing.
        /// </summary>
        public static dynamic getJson(String jsonPath)
        {
            try
            {

                String allFileLine = File.ReadAllText(jsonPath);
               
                dynamic JobJson = JsonConvert.DeserializeObject<dynamic>(allFileLine);

                return JobJson;
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception when parsing json file: " + e);
                return null;
            }

            
        }

        public static List<int> GroupByVector(JObject args)
        {
            // The component tolerance is 0.001, or 0.02 when the model's length unit is "m"; it is
            // used only to replace zero-sized component bounds below.
            var tol = 0.001;
            var structure = args["structure"];
            var lenunit = structure["settings"]["units"]["length"].Value<String>();

            if (lenunit == "m")
            {
                tol = 0.02;
            }

            var vec = args["vector"];

            // Angle tolerance in degrees, compared with AngleBetween results in degrees; an
            // optional "tol" argument overrides it.
            var paralleltol = 1.0;

            if (args["tol"] != null)
            {

                paralleltol = args["tol"].Value<Double>();

            }

            var allmembers = structure["members"];

            // Ids are 1-based positions in the members collection, so the later lookup by
            // id.ToString() expects member keys "1", "2" and so on in that order.
            List<int> allmembersids = new List<int>();

            int currid = 0;

            foreach ( var member in allmembers )
            { 
                if( member == null )
                {
                    currid++;
                    continue;
                }

                allmembersids.Add( ( currid + 1 ));

                currid++;
            }


            var membersids = new List<int>();

            // Each component bound is 1% of the target's size on that axis; for vector [0,0,1], vz
            // is 0.01 while vx and vy fall back to tol.
            var vx = Math.Abs( 0.01 * vec[0].Value<Double>() );
            var vy = Math.Abs( 0.01 * vec[1].Value<Double>() );
            var vz = Math.Abs( 0.01 * vec[2].Value<Double>() );

            if (vx == 0)
            {
                vx = tol;
            }
            if (vy == 0)
            {
                vy = tol;
            }
            if (vz == 0)
            {
                vz = tol;
            }

            for (int i = 0; i < ( allmembersids.Count ) ; i++)
            {
                // The structure is serialized and reparsed for every member, so each getVector
                // call gets its own object carrying want_unit_vector and the current member under
                // "unfiltered_members".
                String cat = " {want_unit_vector: true,structure: " + structure+"     } ";

                var para = JObject.Parse(cat);

                // Members with no properties are skipped and never match.
                if (structure["members"][allmembersids[i].ToString()].Count() > 0)
                {
                    para["unfiltered_members"] = structure["members"][allmembersids[i].ToString()];

                    dynamic mbrvec = getVector( para );

                    var mbrx = Math.Abs(vec[0].Value<Double>() - mbrvec.Item1);
                    var mbry = Math.Abs(vec[1].Value<Double>() - mbrvec.Item2);
                    var mbrz = Math.Abs(vec[2].Value<Double>() - mbrvec.Item3);


                    var vec_and_mbrvec_angle = AngleBetween(vec, new double[3] { mbrvec.Item1, mbrvec.Item2, mbrvec.Item3 }, true );

                    // Angles over 90 degrees are folded so that opposite directions count as
                    // aligned; 170 becomes 10.
                    if (vec_and_mbrvec_angle > 90.0 ) {
                        vec_and_mbrvec_angle = Math.Abs(vec_and_mbrvec_angle - 180.0);
                    }

                    // A member matches if any one test passes: every component difference within
                    // its bound, the vectors parallel within paralleltol, or the folded angle
                    // within paralleltol.
                    if ( ( mbrx <= vx
                        && mbry <= vy 
                        && mbrz <= vz )
                        ||  areTwoVectorsParallel(vec, new double[3] { mbrvec.Item1, mbrvec.Item2, mbrvec.Item3 }, paralleltol) 
                        || Math.Abs( vec_and_mbrvec_angle ) <= paralleltol 
                        ) {

                        membersids.Add(allmembersids[i]);


                    }

                }

            }

            return membersids;
        }

        /// <summary>
        /// True when the angle lies within tol degrees of 0, 180 or 360, so antiparallel vectors
        /// count as parallel.
        /// </summary>
        private static bool areTwoVectorsParallel(dynamic v1, dynamic v2, double tol)
        {
            dynamic phi = AngleBetween( v1, v2, true);

            if (Math.Abs(phi) < tol || Math.Abs(180 - phi) < tol || Math.Abs(360 - phi) < tol)
                return true;

            return false;

        }

        /// <summary>
        /// Divides the dot product by the square root of the product of squared magnitudes, then
        /// applies Acos; the result is in radians unless returndegrees is set. With a zero-length
        /// vector this is 0/0, so the result is NaN and every comparison made on it is false. Works
        /// on JSON arrays or double arrays through GetValue.
        /// </summary>
        private static double AngleBetween( dynamic u, dynamic v, bool returndegrees)
        {
            double dotprod = 0.0;

            for (int i = 0; i < 3; i++)
            {
                dotprod += GetValue( u[ i ]  ) * GetValue( v[i]);
            }

            double umagsq = 0d;

            for (int i = 0; i < 3; i++)
            {
                umagsq += GetValue(u[i]) * GetValue(u[i]);
            }

            double vmagsq = 0.0;

            for (int i = 0; i < 3; i++)
            {
                vmagsq += GetValue(v[i]) * GetValue(v[i]);
            }

            double mag = Math.Sqrt(umagsq * vmagsq);

            double angle = Math.Acos(dotprod / mag);

            if (returndegrees)
                angle = angle * 180 / Math.PI;

            return angle;
        }

        /// <summary>
        /// JSON values and doubles become double; null and any other type give 0.0.
        /// </summary>
        public static double GetValue( dynamic obj )
        {
            double value = 0.0;

            if ( obj == null )
            {
                return 0.0;
            }

            if ( obj is JValue )
            {
                value = ( ( JValue ) obj ).ToObject<double>();
            }
            else if ( obj is double )
            {
                value = ( double ) obj;
            }

            return value;
        }

        /// <summary>
        /// Takes the member's node_A and node_B ids and looks up those nodes by string key. Returns
        /// a tuple of the end-minus-start coordinate differences, each divided by len, with len
        /// itself as Item4. Returns null when no member is given. GroupByVector reads only Item1 to
        /// Item3.
        /// </summary>
        private static dynamic getVector( JObject args )
        {

            var structure = args[ "structure" ];
            var unfiltered_member = args[ "unfiltered_members" ];
            var nodes = args[ "nodes" ];
            var coords = args[ "coords" ];
            var want_unit_vector = ( args[ "want_unit_vector" ] ?? false );

            if ( unfiltered_member != null ) {
                
                int nodeB = unfiltered_member[ "node_A" ].Value<int>();
                int nodeE = unfiltered_member[ "node_B" ].Value<int>();

                var p1 = structure[ "nodes" ][ nodeE.ToString() ];
                var p0 = structure[ "nodes" ][ nodeB.ToString() ];
                
                Double dx = p1[ "x" ].Value<double>() - p0[ "x" ].Value<double>();
                Double dy = p1[ "y" ].Value<double>() - p0[ "y" ].Value<double>();
                Double dz = p1[ "z" ].Value<double>() - p0[ "z" ].Value<double>();

                Double len = Math.Pow( ( Math.Pow( dx , 2 ) + Math.Pow( dy , 2 ) + Math.Pow ( dz , 2 ) ) , 0 );

                return (( dx / ( len  ) ), ( dy / ( len  ) ), ( dz / ( len  ) ) , len );

            }


            return null;
        }

        /// <summary>
        /// Treats values as equal when they differ by at most 0.001.
        /// </summary>
        public static bool IsSame( double a, double b)
        {
            if (Math.Abs(a - b) > 0.001) return false;
            return true;
        }

        /// <summary>
        /// Each node is indexed 0, 1, 2 as its coordinates. Any axis other than "Z" is handled as
        /// Y-vertical. Example with "Y": endpoints (0,0,0) and (0,3,0) give "column", while (0,0,0)
        /// and (2,3,0) give "beam".
        /// </summary>
        public static string GetColumnOrBeam( dynamic node_A , dynamic node_B , string vert_axis )
        {

            var vx_A = node_A[0];
            var vy_A = node_A[1];
            var vz_A = node_A[2];

            var vx_B = node_B[0];
            var vy_B = node_B[1];
            var vz_B = node_B[2];

            bool condition = false;


            if (vert_axis == "Z") {

                condition = IsSame(vx_A, vx_B) && IsSame(vy_A, vy_B) && !IsSame(vz_A, vz_B);
            }
            else
            {
               
                condition = IsSame(vx_A, vx_B) && !IsSame(vy_A, vy_B) && IsSame(vz_A, vz_B);
                
            }
 
            if( condition ) {
               
                return "column";
            }

            return "beam";
        }


        public static List<int> GetColumnList( dynamic structure_obj )
        {
            
            Double tol = 0.001;

            List<int> colids = new List<int>();

            dynamic nodes = structure_obj[ "nodes" ];

            dynamic vert_axis = structure_obj[ "settings" ][ "vertical_axis" ];

            
            // A missing vertical_axis defaults to "Y"; otherwise the raw value of the JSON value
            // is used.
            if ( vert_axis == null ) {
                vert_axis = "Y";
            }
            else
            {
                vert_axis = vert_axis.Value;
            }

            try { 

            dynamic members = structure_obj[ "elements" ];

            List<int> columnlistids = new List<int>();

                // Starts at -1 and is incremented before the null check, so ids are zero-based
                // positions that also count null slots.
                int currid = -1;

                foreach (var i in members)
            {
                    currid++;

                    if (i == null)
                        continue;

                    // The element's "0" and "1" entries are node indexes into nodes.
                    var node_A = nodes[ Convert.ToInt32(i["0"].Value) ];

                    var node_B = nodes[ Convert.ToInt32( i[ "1" ].Value ) ];

                    var typ = GetColumnOrBeam(  node_A , node_B , vert_axis);

                if (typ == "column") {
                        
                        colids.Add(currid);
                
                }

            }

            }catch(Exception e)
            {
                // Any exception ends the walk; the column ids collected up to that point are still
                // returned.
                Console.WriteLine( e.StackTrace );
            }

            return colids;
        }
    }
}
