using System;
using System.Linq;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Creation;
using Autodesk.Revit.DB.Structure;
using NorteTec.RvtFamily;
using CreateRevitFamilies.RvtFamily.Type;
using CreateRevitFamilies.Models;

namespace CreateRevitFamilies.RvtFamily
{
    /// <summary>
    /// Builds one structural family document per call, keeping the new document and its creation
    /// factory in fields.
    /// </summary>
    public class CreateFamilyService
    {
        private Autodesk.Revit.ApplicationServices.Application m_revit;
        private Autodesk.Revit.DB.Document m_familyDocument;
        private FamilyItemFactory m_creationFamily = null;
        private int m_errCount = 0;
        private string m_errorInfo = "";

        /// <summary>
        /// Constructor: no value needed to be assigned.
        /// </summary>
        public CreateFamilyService()
        { 
        }

        /// <summary>
        /// Start to creating the Family
        /// </summary>
        /// <param name="familyCreationModel">Model.FamilyCreationModel object</param>
        /// <returns></returns>
        public string CreateFamily(FamilyCreationModel familyCreationModel)
        {
            var modelDoc = familyCreationModel.RevitDoc;
            var familyType = familyCreationModel.StructuralType;
            // The section is dynamic, so missing keys or wrong types fail only at run time and are
            // rethrown by the catch below.
            dynamic section = familyCreationModel.Section;
            var unitSystem = familyCreationModel.UnitSystem;
            var returnStatus = "Success";
            string templateName = string.Empty;
            string familyName = familyCreationModel.FamilyName;
            m_revit = familyCreationModel.RevitApp;
            try
            {
                // Assigning the Template Name to the variable from the User Input
                if (familyCreationModel.TemplateName == null || familyCreationModel.TemplateName == "")
                {
                    //Checks whether the unitSystem is Imperial or Metric and assign the template name.
                    if ("metric".Equals(unitSystem)){
                        // Only the exact lowercase string "metric" selects the metric template;
                        // any other value, including null, gets the imperial one.
                        templateName = ElleTro.RevitApp.FAMILY_METRIC_COLUMN_TEMPLATE;
                    }
                    else
                    {
                        templateName = ElleTro.RevitApp.FAMILY_IMPERIAL_COLUMN_TEMPLATE;
                    }
                }
                else
                {
                    templateName = familyCreationModel.TemplateName;                
                }

                // Use the template argument created from the above:
                if (templateName == "")
                {
                    // This exception is caught below and rethrown with the creation prefix, so
                    // callers see it as a family creation failure.
                    throw new Exception("Template Name is Blank. Please check your inputs and try again");
                }
                else { m_familyDocument = m_revit.NewFamilyDocument(templateName); }

                #region Initial default template Checkings
                // A document that could not be opened is reported through the return string rather
                // than as an exception.
                if (null == m_familyDocument)
                {
                    returnStatus = "Cannot open family document";
                    return returnStatus;
                }

                // Create a new FamilyItemFactory
                m_creationFamily = m_familyDocument.FamilyCreate;

                // set the units of the family based on the unit system.
                Transaction t1 = new Transaction(m_familyDocument, "Setting Units");

                Units unitSettings = new Units(
                    "metric".Equals(unitSystem)
                    ? UnitSystem.Metric
                    : UnitSystem.Imperial);

                // SetUnits modifies the family document, so it has to run inside an open
                // transaction.
                t1.Start();
                m_familyDocument.SetUnits(unitSettings);
                t1.Commit();

                #endregion


                //dynamcally load the shape based on the user input
                if (section["aux"]["polygons"] == null || section["aux"]["polygons"][0]["shape"] == null) return "failure";
                //assign the FamilyCreationModel object the family document value (Family.rtf)
                familyCreationModel.FamilyDoc = m_familyDocument;

                //Get the shape from the Section Object
                string shape = section.aux["polygons"][0]["shape"];

                // The shape string read from the first polygon picks the concrete creator; it
                // draws into the FamilyDoc set just above.
                IFamilyCreateColumnShape shapecreator = ShapeCreatorFactory.Instance.GetShapeCreatorInstance(shape, unitSystem, familyName);

                // call the execute method within the child class of the IFamilyShape generic interface
                shapecreator.Execute(familyCreationModel);

                //Set the Category of the family template based on the familyType (Framing/Column) selected
                var t = new Transaction(m_familyDocument, "Setting Category");

                // The category is changed after the shape is drawn, in its own transaction on the
                // family document.
                t.Start();
                Autodesk.Revit.DB.Family ownerFamily = m_familyDocument.OwnerFamily;

                // Every structural type other than Column is filed as framing.
                if (familyType == StructuralType.Column)
                {
                    // The category object comes from the model document, looked up by its built-in
                    // id.
                    ownerFamily.FamilyCategory = Category.GetCategory(modelDoc, new ElementId((int)BuiltInCategory.OST_StructuralColumns));
                }
                else
                {
                    ownerFamily.FamilyCategory = Category.GetCategory(modelDoc, new ElementId((int)BuiltInCategory.OST_StructuralFraming));
                }
                t.Commit();

                return returnStatus;
            }
            catch (Exception ex)
            {
                // The original exception is kept as the inner exception, so its stack trace is not
                // lost.
                throw new Exception("Problem in Creating the Family::" + ex.Message, ex);
            }
        }
    }
}
