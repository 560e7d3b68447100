using System;
using System.CodeDom.Compiler;
using System.Reflection;
using Autodesk.Revit;
using Autodesk.Revit.DB;

namespace NorteTec.Util
{
    class SeldeZaUnitUtil
    {
        public delegate double UnitFactorDelegate(string s);
        public static void Main(string[] args)
        {
            GetUnitFactor();
        }


        /// <summary>
        /// Compiles a small class at run time against RevitAPI.dll and calls it through
        /// UnitFactorDelegate. The units argument is ignored, so the result is always the
        /// meters-per-internal-unit factor. A failed compile throws when the compiled assembly is
        /// accessed.
        /// </summary>
        public static double GetUnitFactor()
        {
            string code = @"
                using System;
                using Autodesk.Revit;
                using Autodesk.Revit.DB;
               
            
                namespace SeldeZa
                {                
                    public class DynamicUnitUtil
                    {                
                        public static double GetUnitFactor(string units)
                        {
                            return UnitUtils.ConvertFromInternalUnits(1, UnitTypeId.Meters);
                        }
                    }
                }
            ";


            Microsoft.CSharp.CSharpCodeProvider codeProvider = new Microsoft.CSharp.CSharpCodeProvider();


            CompilerParameters parameters = new CompilerParameters();
            parameters.ReferencedAssemblies.Add("RevitAPI.dll");


            CompilerResults cresults = codeProvider.CompileAssemblyFromSource(parameters, new string[] { code });
            Type unitUtilType = cresults.CompiledAssembly.GetType("SeldeZa.DynamicUnitUtil");
            MethodInfo mi = unitUtilType.GetMethod("GetUnitFactor");
            // Binding with a null target works only because the compiled method is static and its
            // signature matches UnitFactorDelegate.
            var unitFactor = (UnitFactorDelegate)Delegate.CreateDelegate(typeof(UnitFactorDelegate), null, mi);
            double res = unitFactor("Meters");
            Console.WriteLine(res);
            return res;
        }
    }
}
