/*
 * Fills catchment and pollutant tables from land-use polygons. UpdateImpTable writes one fixed
 * value to every catchment. Imperviousnes reads the land-use shape files and cuts them with
 * GeoAPIHelper. For each catchment it then adds up how much of its area each layer covers. With no
 * component list, it writes an area-weighted impervious value to the catchment. With a component
 * list, it writes area-weighted concentrations per component into msm_SWQPollutant rows. Status
 * updates are fired before, during and after the run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LANNOLOR.Amelia.DataModule.Interface.Services;
using LANNOLOR.Amelia.Tools.Interface.Services;
using LANNOLOR.Amelia.MapView.Interface.Services;
using Microsoft.Practices.CompositeUI;
using LANNOLOR.Amelia.DataModule.Services.DataSource.DataTypes;
using GeoAPI.Geometries;
using System.Windows.Forms;
using LANNOLOR.Amelia.Infrastructure.Interface;
using System.Diagnostics;
using LANNOLOR.Amelia.SharedComponents;
using System.Globalization;

namespace LANNOLOR.Amelia.Tools.Services
{
    partial class CatchmentProcessing : ICatchmentProcessing
    {
        private IDataTableContainer _dataTables;

        public void UpdateImpTable(WorkItem workItem, double dImpervious, int modelType)
        {
            _dataTables = (IDataTableContainer)workItem.Services.Get(typeof(IDataTableContainer), true);
            IMUTable catchTable = _dataTables["msm_Catchment"];

            List<string> muidList = catchTable.GetMUIDs();
            // A modelType of 0 selects ModelAImpArea, and any other value selects ModelBMIFlat.
            string column = modelType == 0 ? "ModelAImpArea" : "ModelBMIFlat";
            // The try wraps the whole loop, so the first failure shows its message and stops. Rows
            // written before it keep the new value.
            try
            {
                foreach (string muid in muidList)
                {
                    catchTable.SetValueByCommand(muid,
                        column,
                        dImpervious.ToString(CultureInfo.CurrentCulture));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void Imperviousnes(WorkItem workItem, Dictionary<string, double> landUseLayers, Dictionary<string, List<double>> compList = null)
        {
            _dataTables = (IDataTableContainer)workItem.Services.Get(typeof(IDataTableContainer), true);
            List<IGeometry>[] landUseGeometries = new List<IGeometry>[landUseLayers.Count];
            // Position i links landUseLayers.ElementAt(i), landUseGeometries[i] and each compList
            // list's [i] entry, all in the dictionary's key order. Every compList list therefore
            // needs an entry for each layer index the loop reaches.
            List<string> landUseFiles = new List<string>(landUseLayers.Keys);

            IMSMCatchmentTable catchmentTable = (IMSMCatchmentTable)_dataTables["msm_Catchment"];
            List<string> catchmentMuidList = catchmentTable.GetMUIDs();
            workItem.EventTopics["StatusUpdate"].Fire(catchmentMuidList.Count * 10, new StatusInfoEventArgs(Properties.Resources.Processing_Progress_Started, false, TraceEventType.Information));
            try
            {
                landUseGeometries = GeoAPIHelper.readShapes(landUseFiles);
                int catchIndex = -1;
                for (int i = 0; i < landUseLayers.Count; i++)
                {
                    // Geometries of catchments stored in the database are added to the layer with
                    // this key, and catchIndex records that layer for cutShapes. If no key
                    // matches, catchIndex stays -1.
                    if (landUseLayers.ElementAt(i).Key == "msm_Catchment")
                    {
                        catchIndex = i;
                        // from db to geometry
                        foreach (string muid in catchmentMuidList)
                            landUseGeometries[i].Add(catchmentTable.GetGeometryEx(muid));
                        break;
                    }
                }
                if (landUseLayers.Count > 0)
                    GeoAPIHelper.cutShapes(ref landUseGeometries, catchIndex);

                int componentCount = 0;
                IMUTable swqTable = null;
                if (compList != null)
                {
                    componentCount = compList.Count;
                    // create SWQPollutant in IMSM_DailyUseTypeTable
                    swqTable = _dataTables["msm_SWQPollutant"];
                    swqTable.MultiDelete(null, false);
                }

                double[] FRCs = new double[componentCount];
                foreach (string muid in catchmentMuidList)
                {
                    double dFRC = 0;
                    workItem.EventTopics["StatusUpdate"].Fire(this, new StatusInfoEventArgs("step", false, TraceEventType.Information));
                    // FRCs is shared by all catchments, so it is zeroed for each one.
                    for (int i = 0; i < componentCount; i++)
                        FRCs[i] = 0;

                    double dFRCSum = 0;
                    IGeometry geometry = catchmentTable.GetGeometryEx(muid);

                    double dCatchArea = 0;
                    dCatchArea = geometry.Area;
                    double dSum = 0;
                    bool isAllLanduse = false;

                    for (int i = 0; i < landUseLayers.Count; i++)
                    {
                        if (isAllLanduse)
                            break;

                        KeyValuePair<string, double> landUseLayer = landUseLayers.ElementAt(i);

                        // The "Catchment" key marks a remainder layer: its share is the catchment
                        // area not claimed by earlier layers, and it ends the loop so later layers
                        // are skipped. Example: area 100 with earlier overlaps of 30 and 20 gives
                        // a remainder of 50.
                        if (landUseLayer.Key != "Catchment")
                            dFRC = Shape_IntersectWithShapeFile(landUseGeometries[i], geometry);
                        else
                        {
                            dFRC = dCatchArea - dSum;
                            isAllLanduse = true;
                        }
                        dSum += dFRC;
                        // Overlaps of zero or less add nothing. A negative remainder still lowers
                        // dSum, though.
                        if (dFRC > 0)
                        {
                            if (compList != null)
                            {
                                int j = 0;
                                foreach (string component in compList.Keys)
                                {
                                    // FRC
                                    double constant = compList[component][i];
                                    FRCs[j] = FRCs[j] + dFRC * constant;
                                    j++;
                                }
                            }
                            else
                            {
                                // Each overlap is turned into a fraction of the catchment area and
                                // weighted by the layer's value. Example: area 100, overlaps 30 at
                                // 0.9 and 20 at 0.5 give 0.3*0.9 + 0.2*0.5 = 0.37.
                                dFRCSum = dFRCSum + dFRC / dCatchArea * landUseLayer.Value;
                            }
                        }
                    }

                    if (compList != null)
                    {
                        // Dividing by the total covered area turns the sums into an area-weighted
                        // average. Example: overlaps 30 and 20 with constants 2 and 4 give
                        // (60+80)/50 = 2.8. When dSum is 0, the values stay 0 and no division
                        // happens.
                        if (dSum > 0)
                        {
                            int j = 0;
                            foreach (string component in compList.Keys)
                            {
                                FRCs[j] = FRCs[j] / dSum;
                                j++;
                            }
                        }

                        int i = 0;
                        Hashtable ComponentList = new Hashtable();

                        foreach (string component in compList.Keys)
                        {
                            // Component names that are equal after trimming make Hashtable.Add
                            // throw.
                            ComponentList.Add(component.Trim(), FRCs[i]);
                            i++;

                            // Single quotes are doubled so that MUIDs and component names
                            // containing quotes stay valid inside the filter text.
                            string catchmentComponentLinkage = string.Format("{0} = '{1}' and {2} = '{3}'",
                                                        "CatchmentID",
                                                        muid.Replace("'", "''"),
                                                        "ComponentID",
                                                        component.Replace("'", "''"));

                            Dictionary<string, string> catchComponentRows = swqTable.GetMuidStringFieldsWhereOrder("MUID", catchmentComponentLinkage, null);
                            string catchmentComponentMuid;
                            // A row is created only when no row matches this catchment and
                            // component. Otherwise the first match is updated, so reruns do not
                            // add duplicate rows.
                            if (catchComponentRows.Count <= 0)
                            {
                                IMUData mUData = swqTable.CreateRowData(null);
                                swqTable.Insert(mUData);
                                catchmentComponentMuid = mUData.MUID;
                            }
                            else
                            {
                                catchmentComponentMuid = catchComponentRows.ToList()[0].Key;
                            }
                            // set values at row specified
                            swqTable.SetValueByCommand(catchmentComponentMuid,
                                                        "CatchmentID",
                                                        muid.ToString(CultureInfo.CurrentCulture));
                            swqTable.SetValueByCommand(catchmentComponentMuid,
                                            "MethodNo",
                                            1.ToString(CultureInfo.CurrentCulture));
                            swqTable.SetValueByCommand(catchmentComponentMuid,
                                        "ComponentID",
                                        component.ToString(CultureInfo.CurrentCulture));

                            swqTable.SetValueByCommand(catchmentComponentMuid, "FRCConc", ComponentList[component.Trim()].ToString());
                        }
                    }
                    else
                        catchmentTable.SetValueByCommand(muid,
                            "ModelAImpArea",
                            dFRCSum.ToString(CultureInfo.CurrentCulture));
                }
            }
            finally
            {
                // Runs in finally, so the finished status is sent even when processing throws.
                workItem.EventTopics["StatusUpdate"].Fire(this, new StatusInfoEventArgs(Properties.Resources.Processing_Progress_Finished, false, TraceEventType.Information));
            }
        }

        #region private
        private double FindMaxDistance(IPoint node, IGeometry polygon)
        {
            // Starting at 1 means the result is never below 1, and a null polygon returns 1.
            double dDistance = 1;
            if (polygon == null)
                return dDistance;

            for (int i = 0; i < polygon.Coordinates.Length; i++)
            {
                ICoordinate coordinate = polygon.Coordinates[i];
                double dActualDistance = GetDistance(node, coordinate);
                if (dDistance < dActualDistance)
                    dDistance = dActualDistance;
            }

            return dDistance;
        }

        private string FindTimeAreaCurve(IGeometry polygon, IPoint node, double dDistance)
        {
            double dSectioned = GeoAPIHelper.GetInterSectedTimeArea(polygon, node, dDistance);
            double dFullArea = polygon.Area;
            // The curve depends on the share of the polygon's area returned by
            // GetInterSectedTimeArea.
            double dRatio = dSectioned / dFullArea;

            // Ratios up to 0.37 map to TACurve3, above 0.37 up to 0.6 to TACurve1, and everything
            // else to TACurve2. That includes ratios above 1 and NaN, since every comparison with
            // NaN is false. Example: 0.5 gives TACurve1.
            string retVal = "TACurve2";
            if (dRatio <= 0.37)
                retVal = "TACurve3";
            if (dRatio > 0.37 && dRatio <= 0.6)
                retVal = "TACurve1";
            if (dRatio > 0.6 && dRatio <= 1)
                retVal = "TACurve2";

            return retVal;
        }


        private double GetDistance(IPoint first, ICoordinate next)
        {
            // Plain 2D Euclidean distance; any Z value is ignored.
            return Math.Sqrt((next.X - first.X) * (next.X - first.X) + (next.Y - first.Y) * (next.Y - first.Y));
        }
        #endregion
    }
}
