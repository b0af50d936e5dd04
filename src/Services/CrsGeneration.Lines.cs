using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GeoAPI.Geometries;
using LANNOLOR.Amelia.SharedComponents;
using NetTopologySuite.Features;

namespace LANNOLOR.Amelia.Tools.Services
{
    public partial class CrsGeneration
    {
        /// <summary>
        /// One entry per line of the cross-section shapefile, keyed by its MUID attribute, with
        /// its vertices as points. Null when the shapefile does not exist.
        /// </summary>
        Dictionary<string, List<PointZM>> _GetCrossSectionLines()
        {
            if (string.IsNullOrEmpty(_crsShapes) || !File.Exists(_crsShapes))
                return null;

            Dictionary<string, List<PointZM>> pCrossSections = new Dictionary<string, List<PointZM>>();
            foreach (Feature feature in NetTopologySuite.IO.Esri.Shapefile.ReadAllFeatures(_crsShapes))
            {
                string muidField = feature.Attributes.GetNames().FirstOrDefault(n => string.Equals(n, "MUID", StringComparison.OrdinalIgnoreCase));
                if (muidField == null || feature.Geometry == null)
                    continue;
                pCrossSections[Convert.ToString(feature.Attributes[muidField]).Trim()] = PointZM.D2ZM(new GeometryAdapter(feature.Geometry));
            }
            return pCrossSections;
        }
    }
}
