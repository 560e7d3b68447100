// Plain stand-in for Revit's API: shapes built from faces given by their vertices, for direct
// shapes. Each face becomes one mesh of its vertices; nothing is checked or triangulated.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class DirectShape
    {
        public string ApplicationId { get; set; }

        public string ApplicationDataId { get; set; }
    }

    public class TessellatedFace
    {
        public TessellatedFace(IList<XYZ> outerLoopVertices, ElementId materialId)
        {
            Vertices = outerLoopVertices.ToList();
            MaterialId = materialId;
        }

        internal IList<XYZ> Vertices { get; }

        public ElementId MaterialId { get; }
    }

    public class TessellatedShapeBuilder : IDisposable
    {
        private readonly List<TessellatedFace> faces = new List<TessellatedFace>();
        private bool faceSetOpen;
        private TessellatedShapeBuilderResult result;

        public void OpenConnectedFaceSet(bool isSolid)
        {
            // isSolid is ignored here. In Revit it states whether the faces added to the set
            // should close into a solid.
            faceSetOpen = true;
        }

        public void AddFace(TessellatedFace face)
        {
            if (!faceSetOpen)
                throw new InvalidOperationException("No face set is open.");
            faces.Add(face);
        }

        public void CloseConnectedFaceSet()
        {
            faceSetOpen = false;
        }

        public void Build()
        {
            result = new TessellatedShapeBuilderResult(faces.Select(face =>
            {
                Mesh mesh = new Mesh();
                foreach (XYZ vertex in face.Vertices)
                    mesh.Vertices.Add(vertex);
                return (GeometryObject)mesh;
            }).ToList());
        }

        public TessellatedShapeBuilderResult GetBuildResult()
        {
            if (result == null)
                throw new InvalidOperationException("Build has not been called.");
            return result;
        }

        public void Dispose()
        {
        }
    }

    public class TessellatedShapeBuilderResult
    {
        private readonly IList<GeometryObject> objects;

        internal TessellatedShapeBuilderResult(IList<GeometryObject> objects)
        {
            this.objects = objects;
        }

        public IList<GeometryObject> GetGeometricalObjects() => objects;
    }
}
