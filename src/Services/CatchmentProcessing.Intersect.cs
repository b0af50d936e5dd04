using System.Collections.Generic;
using GeoAPI.Geometries;

namespace LANNOLOR.Amelia.Tools.Services
{
    partial class CatchmentProcessing
    {
        /// <summary>
        /// The area that the layer's shapes share with the catchment; where shapes of the layer
        /// overlap, the shared part is counted once.
        /// </summary>
        private double Shape_IntersectWithShapeFile(List<IGeometry> shapes, IGeometry catchment)
        {
            IGeometry union = null;
            foreach (IGeometry shape in shapes)
                union = union == null ? shape : union.Union(shape);
            return union == null ? 0 : union.Intersection(catchment).Area;
        }
    }
}
