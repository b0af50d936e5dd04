using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Microsoft.Practices.CompositeUI;
using LANNOLOR.Amelia.DataModule;
using LANNOLOR.Amelia.ProjectLoaderPFS.Interface.Service;
using LANNOLOR.Amelia.DataModule.Interface.Services;
using LANNOLOR.Amelia.MapView.Interface.Services;
using LANNOLOR.Amelia.SharedComponents;
using LANNOLOR.Amelia.Infrastructure.Interface;
using LANNOLOR.Amelia.Tools.Interface.Services;
using System.Diagnostics;
using System.Globalization;
using LANNOLOR.Generic;

namespace LANNOLOR.Amelia.Tools.Services
{
	public class CatchmentSlope : ICatchmentSlope
	{
		public enum SlopeLineDirection
		{
			Downstream,
			Upstream
		}


		private SlopeLineDirection _direction;
		private IDataTableContainer _dataTables;
		private IMapViewLayers _mapLayerService;
		private WorkItem _workItem;
		private bool _overwrite;
		private double _minSlope;
		private String _layer;

		private List<string> _warnings;

		public int CalculateSlopeLength(WorkItem workItem, bool overwrite, double minSlope, int direction, String layer, String sRasterFile, int itemNo)
		{
			int count = 0;

			_workItem = workItem;
			_overwrite = overwrite;
			_minSlope = minSlope;
			_direction = (SlopeLineDirection)direction;
			

			_dataTables = workItem.Services.Get<IDataTableContainer>();
			_mapLayerService = workItem.Services.Get<IMapViewLayers>();
			// The raster must be loaded before _ExtractSlopes reads GetDx and cell values from the
			// layer service.
			_mapLayerService.ReadFile(sRasterFile, itemNo, 0);
			this._layer = layer;

			_warnings = new List<string>();

			List<String> sFeatures = _getFeatureList(workItem, _dataTables["msm_Catchment"]);

			// The start message carries the feature count times ten. Each catchment then fires an
			// empty status update.
			_workItem.EventTopics["StatusUpdate"].Fire(this, new StatusInfoEventArgs(String.Format("start {0}",sFeatures.Count*10), false, TraceEventType.Information, -1, 100));

			try
			{
				IMUTable catchMap = _dataTables["msm_Catchment"];

				_dataTables.BeginTransaction();

				string value;
				bool updated;
				List<PointZM>[] slopeLines;
				double avgSlope, avgLength;

				foreach (String sMuid in sFeatures)
				{
					// If one catchment fails, its message is shown and the loop continues with the
					// rest, all inside the same transaction.
					try
					{
						updated = false;
						slopeLines = _ExtractSlopes(sMuid);
						if (slopeLines.Length > 0)
						{
							_CalculateSlopeLength(slopeLines, sMuid, out avgSlope, out avgLength);
							// Without overwrite, only an empty ModelBSlope is filled. Each field
							// is tested on its own, so one can be filled while the other is kept.
							if (_overwrite || catchMap.GetDouble(sMuid, "ModelBSlope", true) == null)
							{
								// The minimum is applied only when writing, so negative slopes are
								// still raised to _minSlope after being warned about.
								if (avgSlope < _minSlope)
								{
									avgSlope = _minSlope;
								}
								// Current culture is used, so the decimal separator follows the
								// user's locale.
								value = avgSlope.ToString(CultureInfo.CurrentCulture);
								catchMap.SetValueByCommand(sMuid, "ModelBSlope", value, null, true, false, null);
								updated = true;
								count++;
							}

							if (_overwrite || catchMap.GetDouble(sMuid, "ModelBLength", true) == null)
							{
								value = avgLength.ToString(CultureInfo.CurrentCulture);
								catchMap.SetValueByCommand(sMuid, "ModelBLength", value, null, true, false, null);
								// A catchment counts once, even when both its slope and its length
								// are written.
								if (!updated)
								{
									count++;
								}
							}
						}	
						_workItem.EventTopics["StatusUpdate"].Fire(this, new StatusInfoEventArgs(String.Empty, false, TraceEventType.Information, -1, 100));
					
					}
					catch (Exception e)
					{
						MessageBox.Show(e.Message);
					}
				}
				_dataTables.EndTransaction();

				if (_warnings.Count > 0)
				{
					string warning = "There were warnings. Do you want to see them?";
					DialogResult result = MessageBox.Show(warning, "MIKE URBAN", MessageBoxButtons.YesNo,
														  MessageBoxIcon.Warning);
					if (result == DialogResult.Yes)
					{
						IProjectFileOperations operations = _workItem.Services.Get<IProjectFileOperations>(true);
						string path = Path.GetDirectoryName(operations.ProjectFilePath) + "\\";
						string tempFile = PathOp.MakeTempFileName(path, "Slope and length", ".txt");
						string filenameLog = Path.Combine(path, tempFile);
						TextWriter tw = new StreamWriter(filenameLog);
						foreach (string warn in _warnings)
						{
							tw.WriteLine(warn);
						}
						tw.Close();
						if (File.Exists(filenameLog))
						{
							ToolCommon.ToolUtil.OpenFile(filenameLog);
						}
					}
				}
				if (count <= 0 && _overwrite)
				{
					MessageBox.Show("Nothing  was updated",
									Application.ProductName);
				}
			}
			finally
			{
				_workItem.EventTopics["StatusUpdate"].Fire(this, new StatusInfoEventArgs("finished", false, TraceEventType.Information, -1, 100));
			}

			return count;
		}

		/// <summary>
		/// get all slopes within the catchment
		/// </summary>
		/// <param name="sMuid"></param>
		/// <returns></returns>
		private List<PointZM>[] _ExtractSlopes(string sMuid)
		{
			// read shape lines
			List<GeoAPI.Geometries.IGeometry> shapeLines = GeoAPIHelper.readShapeLines(_layer);
			
			// intercept geometry lines with catchment
			List<PointZM>[] intercalatedLines = new List<PointZM>[shapeLines.Count];
			long i = 0;
			GeoAPI.Geometries.IGeometry catchment = ((IMUGeomTable)_dataTables["msm_Catchment"]).GetGeometryEx(sMuid);
			foreach (GeoAPI.Geometries.IGeometry geometry in shapeLines)
			{
				// Only lines lying entirely inside the catchment are used. Lines that cross its
				// boundary are dropped, not clipped.
				if (geometry.Within(catchment))
				{
					intercalatedLines[i] = PointZM.D2ZM(geometry);
					i++;
				}
			}

			// for each fragment with slopines, assign a sampling (discretization)
			List<List<PointZM>> slopes = new List<List<PointZM>>();
			foreach (List<PointZM> interLine in intercalatedLines)
			{
				// The array is sized for all shape lines, but only the first i slots are filled.
				if (interLine == null) continue;

				// calculate discretization of discretized line
				int samplesPerCell = 2;
				double dx = _mapLayerService.GetDx;
				// Two samples per raster cell along the line. For example, a 50 m line on a 5 m
				// grid gives 20 segments, which is 21 points.
				int NoSegments = Convert.ToInt32(samplesPerCell * PointZM.ZM22D(interLine).Length / dx);
				// A line shorter than half a cell would round to zero segments, and zero would
				// make GetMDiscretizedLine divide by zero.
				if (NoSegments < 1) NoSegments = 1;
				List<PointZM> discretizedList = CrossSectionUtils.GetMDiscretizedLine(interLine, NoSegments);
				CrossSectionUtils.ExtractZValues(_mapLayerService, discretizedList, false);
				// A single point has zero length, and Length(slopeLine) is used as a divisor
				// later.
				if (discretizedList.Count > 1)
				{
					slopes.Add(discretizedList);
				}
			}

			return slopes.ToArray();
		}


		/// <summary>
		/// sum macroscopic-microscopic slope product per unit lentgh and take the average
		/// </summary>
		/// <param name="slopeLines"></param>
		private void _CalculateSlopeLength(List<PointZM>[] slopeLines,string sMuid, out double avgSlope, out double avgLength)
		{
			avgSlope = 0;
			avgLength = 0;

			// loop the multi intercalated lines
			double SumM_L = 0; //Sum (macro*full Length)
			double SumLength = 0; //Sum (Length)
			foreach (List<PointZM> slopeLine in slopeLines)
			{
				// for each scan line, a sum of product 
				double SumM = 0; //Sum (macro)
				PointZM pA = null;
				PointZM pB = null;
				pA = slopeLine[0];
				//for each segment, sum integrand
				for (int i = 1; i < slopeLine.Count; i++)
				{
					pB = slopeLine[i];
					// trapesoidal integration area
					SumM += (pA.Z + pB.Z) / 2.0 * Math.Abs(pA.M - pB.M);
					pA = pB;
				}
				// Only the reference end changes with the direction. Downstream takes the last
				// sampled point, Upstream the first.
				if (this._direction == SlopeLineDirection.Downstream)
				{
					// final "high" point is the last
					pA = slopeLine[slopeLine.Count - 1];
				}
				else
				{
					pA = slopeLine[0];
				}

				// Undoes the trapezoid so the far-end elevation is measured against the line's
				// mean level. SumM/L is the mean Z, so microLevel = 2*mean - end Z. Example: mean
				// 10.5 m, end point 12 m gives 9 m, and a 100 m line gives (9 - 12)/100*1000 = -30
				// per mille.
				double microLevel = 2 * SumM / Length(slopeLine) - pA.Z;
				// A negative result means the line was digitized against the chosen direction,
				// which is why it is reported as a warning.
				double slope = (microLevel - pA.Z) / Length(slopeLine) * 1000.0;
				SumM_L += slope;
				SumLength += Length(slopeLine); // Sum (Length)
				if (slope < 0)
				{
					_warnings.Add(String.Format("Catchment '{0}' contains a line with negative slope. Did you digitize it in the right direction?\n", sMuid));
				}                
			}
			// average the sums
			avgSlope = SumM_L/slopeLines.Length; // average Sum(macro*Length)
			avgLength = SumLength/slopeLines.Length; // average Sum(Length)
		}
		/// <summary>
		/// return list of all selected features
		/// </summary>
		/// <param name="workItem"></param>
		/// <param name="sourceIMSMTable"></param>
		/// <param name="nullforAll">if return null if 0.</param>
		/// <returns></returns>
		private List<string> _getFeatureList(WorkItem workItem, IMUTable sourceIMSMTable, bool nullforAll = false)
		{
			List<string> sFeatures;
			IMapViewAccessor mapView = workItem.Services.Get<IMapViewAccessor>();
			// A non-empty map selection limits the run to the selected rows. Otherwise every row
			// is returned, or null when nullforAll is set.
			if (mapView != null)
			{
				sFeatures = mapView.GetSelectedMuids(sourceIMSMTable.TableName);
				if (sFeatures.Count > 0)
				{
					return sFeatures;
				}
			}
			if (nullforAll)
				return null;
			return sourceIMSMTable.GetMUIDs();
		}

		/// <summary>
		/// return list of all selected features
		/// </summary>
		/// <param name="workItem"></param>
		/// <param name="layer"></param>
		/// <param name="nullforAll"></param>
		/// <returns></returns>
		private List<string> _getShapeList(WorkItem workItem, string layer, bool nullforAll = false)
		{
			List<string> sFeatures = null;
			IMUTable sourceIMSMTable = _dataTables[layer];
			IMapViewAccessor mapView = workItem.Services.Get<IMapViewAccessor>();
			if (mapView != null)
			{
				sFeatures = mapView.GetSelectedMuids(layer);
				if (sFeatures.Count > 0)
				{
					return sFeatures;
				}
			}
			if (nullforAll)
				return null;
			return sourceIMSMTable.GetMUIDs();
		}

		/// <summary>
		/// computes length of the line given the node coordinates
		/// </summary>
		/// <param name="list"></param>
		/// <returns></returns>
		private double Length(List<PointZM> list)
		{
			double length = 0.0;
			for (int nd = 1; nd < list.Count; nd++)
			{
				// Horizontal length only. Z is ignored, so this is the plan length of the line.
				length += Math.Sqrt((list[nd - 1].X - list[nd].X) * (list[nd - 1].X - list[nd].X) + (list[nd - 1].Y - list[nd].Y) * (list[nd - 1].Y - list[nd].Y));
			}
			return length;
		}
	}


	internal class CrossSectionUtils
	{
		/// <summary>
		/// this function discretize the segment with NoSegments and a value of M
		/// </summary>
		/// <param name="pXYLine"></param>
		/// <param name="NoSegments"></param>
		/// <returns></returns>
		public static List<PointZM> GetMDiscretizedLine(List<PointZM> pXYLine, int NoSegments)
		{
			double d;
			PointZM pZM;
			List<PointZM> pOutList = new List<PointZM>();

			for (int i = 0; i < (NoSegments + 1); i++)
			{
				// This is the fraction of the line from 0 to 1, giving NoSegments + 1 evenly
				// spaced points with both ends included.
				d = (double)i / NoSegments;
				pZM = GeoAPIHelper.DistanceToPoint(pXYLine, d);
				pOutList.Add(pZM);
			}
			return pOutList;
		}

		/// <summary>
		/// extract the elevations of the grid file to the intersections
		/// </summary>
		/// <param name="mapLayerService"></param>
		/// <param name="pPoints"></param>
		/// <param name="bInterpolate"></param>
		public static void ExtractZValues(IMapViewLayers mapLayerService, List<PointZM> pPoints, bool bInterpolate)
		{
			// The raster's delete value is used as the no-data marker. If it can't be converted,
			// NaN is used, and since NaN never equals a float, every cell value is then accepted.
			float fNoData = -99999;
			try
			{
                fNoData = Convert.ToSingle(mapLayerService.GetDeleteValue);
			}
			catch (Exception)
			{
				fNoData = float.NaN;
			}
			float fElev;
			int iNoPoints = pPoints.Count;
			for (int i = 0; i < iNoPoints; i++)
			{
			    if (bInterpolate)
			        fElev = mapLayerService.GetInterpolatedValue(pPoints[i].X, pPoints[i].Y);
			    else
                    fElev = mapLayerService.GetCellValue(pPoints[i].X, pPoints[i].Y);

				// No-data cells leave the point's Z as GetMDiscretizedLine produced it.
				if (fElev != fNoData)
				{
					pPoints[i].Z = Convert.ToDouble(fElev);
				}
			}
		}
		
	}
}
