/*
 * Converts materials between Revit and SkyCiv API models in both directions. GetMaterial reads a
 * Revit material and its structural asset, then converts modulus and strengths with factors chosen
 * by the export unit system. It gets a class from GetMaterialClass, which runs each name through a
 * CSV translation table before keyword matching. CreateSteelMaterial goes the other way inside a
 * SubTransaction, so an open Transaction on the document must already exist. It uses
 * GetRevitMaterialFromName to reuse or duplicate a material by name. Each direction reads its own
 * static unit_system flag.
 */
using Constants = ElleTro.Constant.Constants;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB;
using NorteTec.Services;
using NorteTec.Models;
using System.Diagnostics;

namespace NorteTec.Util
{
    public class MaterialUtil
    {
        public static SkyCivAPI.Models.Material GetMaterial(Document doc, int materialIndex, ElementId materialId)
        {
            double factorFromDensity = 1;
            double factorFromPressure = 1;
            double factorFromYieldStrength = 1;
            // Any value other than "METRIC" takes the imperial branch, so the factors are never
            // left at 1.
            if (ElleTro.RevitCommandExport.unit_system == "METRIC")
            {
                factorFromDensity = BaseUtil.GetConversionUnit("KilonewtonsPerCubicMeter", "from");
                factorFromPressure = BaseUtil.GetConversionUnit("NewtonsPerSquareMillimeter", "from");
                factorFromYieldStrength = BaseUtil.GetConversionUnit("NewtonsPerSquareMillimeter", "from");
            }
            else
            {
                factorFromDensity = BaseUtil.GetConversionUnit("PoundsForcePerCubicFoot", "from");
                factorFromPressure = BaseUtil.GetConversionUnit("KipsPerSquareInch", "from");
                factorFromYieldStrength = BaseUtil.GetConversionUnit("KipsPerSquareInch", "from");
            }

            SkyCivAPI.Models.Material SeldeZaMaterial = null;
            // With no material, the result has only an index and the name "Unknown"; Class,
            // modulus, strengths and density keep their defaults.
            if (materialId == ElementId.InvalidElementId)
            {
                SeldeZaMaterial = new SkyCivAPI.Models.Material(materialIndex, "Unknown");
            }
            else
            {
                var material = doc.GetElement(materialId) as Autodesk.Revit.DB.Material;
                var materialNameCheck = material.Name;
                // Both quote characters are removed from the name sent to SkyCiv, but
                // classification on the next lines still uses the unmodified material.Name.
                materialNameCheck = materialNameCheck.Replace("\"", "");
                materialNameCheck = materialNameCheck.Replace("'", "");
                SeldeZaMaterial = new SkyCivAPI.Models.Material(materialIndex, materialNameCheck);

                // Without a structural asset, GetElement returns no PropertySetElement, so only
                // name and class get filled in.
                var propElem = doc.GetElement(material.StructuralAssetId) as PropertySetElement;
                var materialClass = GetMaterialClass(material.MaterialClass, material.Name);
                SeldeZaMaterial.Class = materialClass;

                if (propElem != null)
                {
                    var asset = propElem.GetStructuralAsset();
                    // Only the X component of the modulus and Poisson ratio is read. The pressure
                    // factor converts it from Revit internal units.
                    SeldeZaMaterial.Elasticity_modulus = asset.YoungModulus.X * factorFromPressure;
                    SeldeZaMaterial.Poissons_ratio = asset.PoissonRatio.X;

                    // These literals match the lowercase enum names that GetMaterialClass returns;
                    // wood and other classes get no strength values.
                    if ("steel".Equals(SeldeZaMaterial.Class))
                    {
                        SeldeZaMaterial.YieldStrength = asset.MinimumYieldStress * factorFromYieldStrength;
                        SeldeZaMaterial.UltimateStrength = asset.MinimumTensileStrength * factorFromYieldStrength; // using asset.MinimumTensileStrength instead of updated UltimateStrenth 
                    }
                    else if ("concrete".Equals(SeldeZaMaterial.Class))
                    {
                        SeldeZaMaterial.UltimateStrength = asset.MinimumTensileStrength * factorFromYieldStrength; // using asset.MinimumTensileStrength instead of updated UltimateStrenth 
                    }

                    // Unlike the other properties, density is taken from the display string, which
                    // uses the document's own units. Everything after the first space, the unit
                    // symbol, is dropped.
                    string densityFormatted = UnitFormatUtils.Format(material.Document.GetUnits(), SpecTypeId.MassDensity, asset.Density, false);
                    if (densityFormatted != null) { densityFormatted = densityFormatted.Split(' ')[0]; }
                    //clean the density value from unit symbol and keep the values what user wants
                    Units units = material.Document.GetUnits();
                    // These are the enum member names, so they are compared as "Comma" and "Dot".
                    string decimalSymbol = units.DecimalSymbol.ToString();
                    string digitGroupingSymbol = units.DigitGroupingSymbol.ToString();
                    // Example with comma decimal and dot grouping: "7.850,00" loses its dots to
                    // become "7850,00", then turns into "7850.00".
                    if (decimalSymbol.Equals("Comma"))
                    {
                        // Grouping dots must go before commas become dots; the reverse order would
                        // strip the decimal point as well.
                        if (digitGroupingSymbol.Equals("Dot") && densityFormatted.Contains("."))
                        {
                            densityFormatted = densityFormatted.Replace(".", "");
                        }
                        if (densityFormatted.Contains(","))
                        {
                            densityFormatted = densityFormatted.Replace(",", ".");
                        }
                    }

                    // Density is kept as the number the user sees in the model's display units,
                    // not in internal units; if parsing fails, TryParse leaves Density at 0. The
                    // string now has a dot decimal, so it is read the same under any culture.
                    double.TryParse(densityFormatted, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out SeldeZaMaterial.Density);
                }
            }

            return SeldeZaMaterial;
        }

        public static string GetMaterialClass(string revitMaterialClass, string materialName)
        {
            string propertyType = "";
            // Trim also removes any carriage return left on a translated value, because the CSV is
            // split on '\n' only.
            string _revitMaterialClass = TranslateMaterialPropeties(revitMaterialClass).Trim();
            string _materialName = TranslateMaterialPropeties(materialName).Trim();

            // The checks run in order: concrete, then wood, both tested on the Revit class, then
            // steel, tested on the material name. For example, class "Metal" with name "Steel
            // S355" gives "steel". Anything else gives "other".
            if (_revitMaterialClass.ToLower().Contains(Constants.Enums.MaterialClass.Concrete.ToString().ToLower()))
            {
                propertyType = Constants.Enums.MaterialClass.Concrete.ToString().ToLower();
            }
            else if (_revitMaterialClass.ToLower().Contains(Constants.Enums.MaterialClass.Wood.ToString().ToLower()))
            {
                propertyType = Constants.Enums.MaterialClass.Wood.ToString().ToLower();
            }
            else if (_materialName.ToLower().Contains(Constants.Enums.MaterialClass.Steel.ToString().ToLower()))
            {
                propertyType = Constants.Enums.MaterialClass.Steel.ToString().ToLower();
            }
            else
            {
                propertyType = Constants.Enums.MaterialClass.Other.ToString().ToLower();
            }
            return propertyType;
        }

        private static string TranslateMaterialPropeties(string compareValue)
        {
            try
            {
                if (compareValue != null)
                {
                    // Each CSV row is read as key,value. A row matches when its key equals or is
                    // contained in the input, ignoring case, and the first matching row in file
                    // order supplies the translation.
                    string translateCsv = MaterialRes.Material_i18N_csv;
                    string[] lines = translateCsv.Split('\n');

                    List<string[]> materialClassTranslateValue = lines
                    .Select(line => line.Split(','))
                    .Where(key => key[0].ToLower() == compareValue.ToLower() || compareValue.ToLower().Contains(key[0].ToLower())).ToList();
                    if (materialClassTranslateValue != null && materialClassTranslateValue.Count() > 0 )
                    {
                        return materialClassTranslateValue[0][1];
                    }
                }
            }
            catch (Exception)
            {
                // Any failure while reading the table returns the input untranslated, so
                // classification still runs on the raw text.
                return compareValue;
            }
            return compareValue;
        }

        /// <summary>
        /// The SkyCiv material is read dynamically: its name through name.Value and its class
        /// through the "class" indexer.
        /// </summary>
        public static Autodesk.Revit.DB.Material CreateSteelMaterial(Document doc, dynamic seldezaMaterial)
        {
            SubTransaction tt_trans = new SubTransaction(doc);
            tt_trans.Start();
            Autodesk.Revit.DB.Material newMaterial = null;


            double factorFromDensity = 1;
            double factorFromPressure = 1;
            double factorFromYieldStrength = 1;

            if (SkyCivToRevitService.unit_system == "METRIC")
            {
                factorFromDensity = BaseUtil.GetConversionUnit(UnitsEnum.KILONEWTONSPERCUBICMETER, "to");
                factorFromPressure = BaseUtil.GetConversionUnit(UnitsEnum.NEWTONSPERSQUAREMILLIMETER, "to");
                factorFromYieldStrength = BaseUtil.GetConversionUnit(UnitsEnum.NEWTONSPERSQUAREMILLIMETER, "to");
            }

            // check if material with same name exists
            var materialName = seldezaMaterial.name.Value;
            var materialClass = seldezaMaterial["class"].Value;
            // An existing name match is duplicated with an "_new" suffix; the copy an earlier
            // import made under that name is taken again.
            Autodesk.Revit.DB.Material existMaterial = GetRevitMaterialFromName(doc, materialName);
            // The name comparison is case-sensitive and exact, done by GetRevitMaterialFromName.
            if (existMaterial != null)
            {
                newMaterial = GetRevitMaterialFromName(doc, existMaterial.Name + "_new") ?? existMaterial.Duplicate(existMaterial.Name + "_new");
                Debug.WriteLine(existMaterial.MaterialClass);
            }
            else
            {
                // A newly created material is coloured red. Only the "steel" class is also given
                // the Metal class and category; other classes keep Revit's defaults.
                ElementId elemmat = Autodesk.Revit.DB.Material.Create(doc, materialName);
                newMaterial = doc.GetElement(elemmat) as Autodesk.Revit.DB.Material;
                newMaterial.Color = new Autodesk.Revit.DB.Color(255, 0, 0);
                if (materialClass == "steel")
                {
                    newMaterial.MaterialClass = "Metal";
                    newMaterial.MaterialCategory = "Metal";
                }
            }            

            // Committing the SubTransaction folds the change into the caller's enclosing
            // transaction.
            tt_trans.Commit();
            return newMaterial;
        }


        private static Autodesk.Revit.DB.Material GetRevitMaterialFromName(Document doc, string name)
        {
            // Scans every element in the Materials category and returns the first with an exact
            // name match, or null when none matches.
            FilteredElementCollector fec = new FilteredElementCollector(doc);
            fec.WherePasses(new ElementCategoryFilter(BuiltInCategory.OST_Materials));
            var result = fec.Where(element => element.Name == name);
            if (result.Count() == 0)
                return null;
            return result.First() as Autodesk.Revit.DB.Material;
        }
    }
}
