/*
 * Builds cross sections from the lines returned by _GetCrossSectionLines, keyed by cross-section
 * name, and writes them into the ms_CRS and ms_CRSD tables. GenerateCrs runs the pipeline: it
 * picks a segmentation mode, resamples each line along its chainage (M) and takes elevations from
 * the DEM layer, optionally carves a slot at each section's lowest point, then writes the rows in
 * one transaction and can also update matching msm_Link records. The settings properties must be
 * set before GenerateCrs is called. GenerateCrs also fills the service fields, so the private
 * helpers only work after it has started. Each stage fires "start", per-item and "finished"
 * StatusUpdate events, and name clashes found while writing are gathered as warnings that the user
 * can open as a text file.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.IO;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.ObjectBuilder;
using LANNOLOR.Amelia.SharedComponents;
using LANNOLOR.Amelia.Tools.ToolCommon;
using LANNOLOR.Amelia.Tools.Interface.Services;
using LANNOLOR.Amelia.Infrastructure.Interface;
using LANNOLOR.Amelia.MapView.Interface.Services;
using LANNOLOR.Amelia.MapView.Interface;
using System.Diagnostics;
using LANNOLOR.Amelia.ProjectLoaderPFS.Interface.Service;
using LANNOLOR.Amelia.DataModule.Interface.Services;
using LANNOLOR.Generic;


namespace LANNOLOR.Amelia.Tools.Services
{
    public partial class CrsGeneration : ICrsGeneration
    {
        /// <summary>
        /// Shown when a section would need more than 1499 segments, and also when any numeric
        /// conversion in _CutCrossSectionsOnDEM fails.
        /// </summary>
        const string sError = "The specified Max Distance is too short that it makes the cross section points exceed 1500. Please try again.";
        /// <summary>
        /// These five fields are assigned at the start of GenerateCrs and read by the private
        /// helpers, so none of the helpers can run before it.
        /// </summary>
        IMapViewAccessor _mapAccessorService;
        IMapViewLayers _mapViewLayerService;
        WorkItem _workItem;
        IDataTableContainer _dataTables;
        /// <summary>
        /// Replaced with an empty list on every GenerateCrs call, so warnings never carry over
        /// between runs.
        /// </summary>
        List<string> _warnings;

        /// <summary>
        /// GenerateCrs treats a value of 1 as a request for max-length segmentation, and any other
        /// value as a request for a fixed segment count.
        /// </summary>
        int _iCrsPoints;
        double _wallHeight;
        /// <summary>
        /// Used only in MaxSegmentLength mode, where it divides the line length. With zero, any
        /// line of positive length fails the 1499-segment check.
        /// </summary>
        double _maxLength;
        /// <summary>
        /// Serves both as the slot width, split half to each side of the lowest point, and as the
        /// depth by which that point is lowered.
        /// </summary>
        double _depthSlot;
        CrsSegmentationMethod _method;
        /// <summary>
        /// Holds the points per cross section as set, and GenerateCrs decrements it in place to
        /// turn it into a segment count.
        /// </summary>
        int _iNumSegments;
        string _dem;
        string _crsShapes;
        bool _bUpdateLinks;
        bool _bCreateSlot;

        public enum CrsSegmentationMethod
        {
            MaxSegmentLength = 0,
            NumberSegments = 1,
        }

        public int CrsPoints
        {
            get { return _iCrsPoints; }
            set { _iCrsPoints = value; }
        }

        public double WallHeight
        {
            get { return _wallHeight; }
            set { _wallHeight = value; }
        }

        public double MaxSegmentLength
        {
            get { return _maxLength; }
            set { _maxLength = value; }
        }

        public double DepthSlot
        {
            get { return _depthSlot; }
            set { _depthSlot = value; }
        }

        public CrsSegmentationMethod SegmentationMethod
        {
            get { return _method; }
            set { _method = value; }
        }

        public int PointsPerCrs
        {
            get { return _iNumSegments; }
            set { _iNumSegments = value; }
        }

        public string DemLayer
        {
            get { return _dem; }
            set { _dem = value; }
        }

        public string CrsShapes
        {
            get { return _crsShapes; }
            set { _crsShapes = value; }
        }

        public bool UpdateLinks
        {
            get { return _bUpdateLinks; }
            set { _bUpdateLinks = value; }
        }

        public bool CreateSlot
        {
            get { return _bCreateSlot; }
            set { _bCreateSlot = value; }
        }

        /// <summary>
        /// Returns false when no cross-section lines are found, or when the DEM cannot be read or a
        /// segment limit fails (both give null). It returns true even when some sections were
        /// skipped with warnings.
        /// </summary>
        public bool GenerateCrs(WorkItem workItem, bool overwrite)
        {
            _workItem = workItem;
            _dataTables = _workItem.Services.Get<IDataTableContainer>();
            _mapViewLayerService = _workItem.Services.Get<IMapViewLayers>();
            _mapAccessorService = _workItem.Services.Get<IMapViewAccessor>();
            _warnings = new List<string>();

            // Setting the mode here overrides any value assigned through SegmentationMethod.
            if (_iCrsPoints == 1) _method = CrsSegmentationMethod.MaxSegmentLength;
            else
            {
                _method = CrsSegmentationMethod.NumberSegments;
                // N points span N-1 segments, so PointsPerCrs of 11 becomes 10 segments for the
                // resampling step.
                _iNumSegments--;
            }

            Dictionary<string, List<PointZM>> pCrossSections = _GetCrossSectionLines();
            if (pCrossSections != null && pCrossSections.Count > 0)
            {
                // A null result here means the DEM failed to read or a section broke the segment
                // limit; it is caught by the null check further down.
                pCrossSections = _CutCrossSectionsOnDEM(pCrossSections);
            }
            else return false; //no cross sections found

            // Slots are carved by editing the point lists in place, so the rows written afterwards
            // already contain the slots.
            if (_bCreateSlot && pCrossSections != null && pCrossSections.Count > 0)
            {
                _CreateSlots(pCrossSections);
            }

            if (pCrossSections == null)
                return false;

            _WriteToDatabaseForMouseMode(pCrossSections);

            if (_warnings.Count > 0)
            {
                string  mStr =  "There were warnings. Do you want to see them?";
                DialogResult result = System.Windows.Forms.MessageBox.Show(mStr, Application.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (result == DialogResult.Yes)
                {
                    var operations = _workItem.Services.Get<IProjectFileOperations>(true);
                    // Warnings go next to the project file. If that directory is missing, the
                    // empty string makes the path relative to the current directory.
                    string dir = Path.GetDirectoryName(operations.ProjectFilePath) + "\\";
                    if (!Directory.Exists(dir))
                    {
                        dir = "";
                    }
                    string fName = PathOp.MakeTempFileName(dir, @"Cross Section Generations", @".txt");
                    string fileName = Path.Combine(dir, fName);
                    TextWriter tw = new StreamWriter(fileName);
                    foreach (string warn in _warnings)
                    {
                        tw.WriteLine(warn);
                    }
                    tw.Close();
                    // The file is only opened if it exists after writing.
                    if (File.Exists(fileName)) 
                        ToolUtil.OpenFile(fileName);
                }
            }
            return true;
        }


        /// <summary>
        /// Writes one ms_CRS row (TypeNo 4) per section and one ms_CRSD row per point, with Sqn
        /// counting from 1, HX set to the chainage M and WZ to the elevation Z. With a positive
        /// wall height, an extra row is added before the first point and after the last, at the
        /// same chainage but raised by the wall height. So a 5-point section gives 7 rows, Sqn 1 to
        /// 7, with vertical walls at both ends.
        /// </summary>
        void _WriteToDatabaseForMouseMode(Dictionary<string, List<PointZM>> pCrossSections)
        {
            PointZM mPoint;
            
            try
            {
                // The start message puts the section count times ten into its text.
                _workItem.EventTopics["StatusUpdate"].Fire(this, new StatusInfoEventArgs(String.Format("start {0}", pCrossSections.Count * 10), false, TraceEventType.Information, -1, 100));

                // The finally block closes the transaction however the loop exits, including on an
                // exception partway through.
                _dataTables.BeginTransaction();
               
                foreach (string key in pCrossSections.Keys)
                {
                    string sCrsName = key;
                    Dictionary<string, object> pValues = new Dictionary<string, object>();

                    // A name that already exists gets a warning and is skipped entirely: no header
                    // row, no points, and no link update.
                    if (_dataTables["ms_CRS"].IsMUIDExist(sCrsName))
                    {
                        // Database already contains a record with this Id.
                        string str = String.Format("The database already contains data for cross section '{0}'. The data was left unmodified. Please delete it first.", key);
                        _warnings.Add(str);
                        continue;
                    }

                    pValues.Add("TypeNo", 4);
                    // sCrsName is passed by ref, so the insert call may change it. The CrsId
                    // column of the point rows still uses the original key.
                    _dataTables["ms_CRS"].InsertByCommand(ref sCrsName, null, pValues);

                    int iSegments = pCrossSections[key].Count;
                    // Sequence counter shared by the optional wall rows and the terrain rows, so
                    // Sqn stays continuous.
                    int iPoints = 1;
                    if (_wallHeight > 0)
                    {
                        pValues.Clear();
                        mPoint = pCrossSections[key][0];
                        pValues.Add("CrsId", key);
                        pValues.Add("Sqn", iPoints++);
                        pValues.Add("HX", mPoint.M);
                        pValues.Add("WZ", mPoint.Z + _wallHeight);
                        _dataTables["ms_CRSD"].InsertByCommand(ref sCrsName, null, pValues);

                    }
                    for (int i = 0; i < iSegments; i++)
                    {
                        pValues.Clear();
                        mPoint = pCrossSections[key][i];

                        pValues.Add("CrsId", key);
                        pValues.Add("Sqn", iPoints++);
                        pValues.Add("HX", mPoint.M);
                        pValues.Add("WZ", mPoint.Z);
                        
                        _dataTables["ms_CRSD"].InsertByCommand(ref sCrsName, null, pValues);
                    }
                    
                    if (_wallHeight > 0)
                    {
                        pValues.Clear();
                        // The last index is valid because _CutCrossSectionsOnDEM keeps only lists
                        // with more than one point.
                        mPoint = pCrossSections[key][iSegments - 1];
                        pValues.Add("CrsId", key);
                        pValues.Add("Sqn", iPoints++);
                        pValues.Add("HX", mPoint.M);
                        pValues.Add("WZ", mPoint.Z + _wallHeight);
                        _dataTables["ms_CRSD"].InsertByCommand(ref sCrsName, null, pValues);
                    }

                    // The link with the same id as the cross section is updated only if it is in
                    // the active set. Its CrsID is set to the section name and its TypeNo to "2".
                    if (_bUpdateLinks && _dataTables["msm_Link"].IsMuidExistInActive(key))
                    {
                        _dataTables["msm_Link"].SetValueByCommand(key, "CrsID", key);
                        _dataTables["msm_Link"].SetValueByCommand(key, "TypeNo", "2");
                    }


                    _workItem.EventTopics["StatusUpdate"].Fire(this, new StatusInfoEventArgs("", false, TraceEventType.Information, -1, 100));
                }
            }
            finally
            {
                _dataTables.EndTransaction();

                _workItem.EventTopics["StatusUpdate"].Fire(this, new StatusInfoEventArgs("finished", false, TraceEventType.Information, -1, 100));
            }
        }

        void _UnitConvertion(Dictionary<string, List<Point2D>> pCrossSections)
        {
        }

        /// <summary>
        /// For each section, finds the lowest point and opens a slot of width _depthSlot centred on
        /// its chainage. Points between each slot edge and the lowest point are removed. Where no
        /// point sits exactly on an edge, a point interpolated from the neighbouring pair is
        /// inserted there. Example: M 0,2,4,6,8 with Z 5,3,1,3,5 and depth 2 gives edges at M 3 and
        /// M 5 with Z 2, and the lowest point drops from Z 1 to Z -1, leaving a V-shaped notch.
        /// </summary>
        void _CreateSlots(Dictionary<string, List<PointZM>> pCrossSections)
        {
            string sLinkID = "";
            PointZM point;

            try
            {
                _workItem.EventTopics["StatusUpdate"].Fire(this, new StatusInfoEventArgs(String.Format("start {0}", pCrossSections.Count * 10), false, TraceEventType.Information, -1, 100));

                foreach (string key in pCrossSections.Keys)
                {
                    sLinkID = key;
                    List<PointZM> mPointList = pCrossSections[sLinkID];

                    int iNumPoints = mPointList.Count;
                    double dnSlotChainage = 0;
                    double dnFirstLPOX = 0;
                    double dnSecondRPOX = 0;

               
                    // The strict comparison below keeps the first of several equally low points.
                    double dnLowestPointZ = double.MaxValue;
                    int iLowestPointIndex = -1;
                    for (int i = 0; i < iNumPoints; i++)
                    {
                        point = mPointList[i];
                        double ZPosition = point.Z;
                        if (ZPosition < dnLowestPointZ)
                        {
                            dnLowestPointZ = ZPosition;
                            iLowestPointIndex = i;
                        }
                    }


                    point = mPointList[iLowestPointIndex];
                    dnSlotChainage = point.M;
                    dnFirstLPOX = dnSlotChainage - _depthSlot / 2;
                    dnSecondRPOX = dnSlotChainage + _depthSlot / 2;

                    int iCurrentLIndex = -1;
                    int iCurrentRIndex = -1;
                    bool isWithinSection = false;

                    // On the left side, the search runs from the start of the list up to the
                    // lowest point.
                    bool isFirstPointExist = isLPointExist(iLowestPointIndex, dnFirstLPOX, mPointList, out iCurrentLIndex, out isWithinSection);
                    if (isFirstPointExist)
                    {
                        // When a point already lies on the left edge, only the points strictly
                        // between it and the lowest point are removed, and the lowest index is
                        // shifted back by the number removed.
                        int indexDiff = iLowestPointIndex - iCurrentLIndex - 1;
                        if (indexDiff >= 1)
                        {
                            mPointList.RemoveRange(iCurrentLIndex + 1, indexDiff);
                            iLowestPointIndex -= indexDiff;
                        }

                    }
                    else if (isWithinSection && iCurrentLIndex > 0 && mPointList.Count > 1)
                    {
                        // The new point copies the lowest point and then takes the edge chainage
                        // and the interpolated Z.
                        PointZM pTemp = new PointZM(point);
                        double xB4 = mPointList[iCurrentLIndex - 1].M;
                        double xAfter = mPointList[iCurrentLIndex].M;
                        double zB4 = mPointList[iCurrentLIndex - 1].Z;
                        double zAfter = mPointList[iCurrentLIndex].Z;
                        double zNew = getZ(dnFirstLPOX, xB4, zB4, xAfter, zAfter);
                        pTemp.M = dnFirstLPOX;
                        pTemp.Z = zNew;
                        mPointList.Insert(iCurrentLIndex, pTemp);
                        // The insertion lies left of the lowest point, so that point's index moves
                        // up by one.
                        iLowestPointIndex += 1;
                        // Removes the points left between the inserted edge and the lowest point.
                        // In the worked example the difference is 1, so nothing is removed.
                        if (iLowestPointIndex - iCurrentLIndex > 1)
                        {
                            int indexDiff = iLowestPointIndex - iCurrentLIndex - 1;
                            mPointList.RemoveRange(iCurrentLIndex + 1, indexDiff);
                            iLowestPointIndex -= indexDiff;
                        }
                    }

                    isWithinSection = false;
                    bool isSecondPointExist = isRPointExist(iLowestPointIndex, dnSecondRPOX, mPointList, out iCurrentRIndex, out isWithinSection);

                    if (isSecondPointExist)
                    {
                        // Removals on this side are to the right of the lowest point, so its index
                        // stays valid for the final lowering.
                        int indexDiff = iCurrentRIndex - iLowestPointIndex - 1;
                        if (indexDiff >= 1)
                        {
                            mPointList.RemoveRange(iLowestPointIndex + 1, indexDiff);
                        }

                    }
                    else if (isWithinSection && iCurrentRIndex > 0 && mPointList.Count > 1)
                    {
                        PointZM pTemp = new PointZM(point);
                        double xB4 = mPointList[iCurrentRIndex - 1].M;
                        double xAfter = mPointList[iCurrentRIndex].M;
                        double zB4 = mPointList[iCurrentRIndex - 1].Z;
                        double zAfter = mPointList[iCurrentRIndex].Z;
                        double zNew = getZ(dnSecondRPOX, xB4, zB4, xAfter, zAfter);
                        pTemp.M = dnSecondRPOX;
                        pTemp.Z = zNew;
                        // The new point takes index iCurrentRIndex, and any points between the
                        // lowest point and it are removed next.
                        mPointList.Insert(iCurrentRIndex, pTemp);

                        if (iCurrentRIndex - iLowestPointIndex > 1)
                        {
                            int indexDiff = iCurrentRIndex - iLowestPointIndex - 1;
                            mPointList.RemoveRange(iLowestPointIndex + 1, indexDiff);

                        }
                    }

                    // The point is read, lowered by the slot depth and stored back. This keeps the
                    // change whether PointZM is a value type or a reference type.
                    point = mPointList[iLowestPointIndex];
                    point.Z -= _depthSlot;
                    mPointList[iLowestPointIndex] = point;
                    _workItem.EventTopics["StatusUpdate"].Fire(this, new StatusInfoEventArgs("", false, TraceEventType.Information, -1, 100));

                }
            }
            finally
            {
                _workItem.EventTopics["StatusUpdate"].Fire(this, new StatusInfoEventArgs("finished", false, TraceEventType.Information, -1, 100));

            }

        }

        /// <summary>
        /// Scans from index 0 up to slotPosition for the first point whose M is at least pX. An
        /// exact match returns true with that index. A greater M returns false with the index
        /// before which a new point belongs, and isWithinSection set. A pX before the first point
        /// returns false with index -1, and isWithinSection false.
        /// </summary>
        bool isLPointExist(int slotPosition, double pX, List<PointZM> pPoints, out int pInsertIndex, out bool isWithinSection)
        {
            pInsertIndex = -1;
            isWithinSection = false;
            if (pX >= pPoints[0].M)
            {
                isWithinSection = true;
                for (int i = 0; i <= slotPosition; i++)
                {
                    // Exact floating-point equality, so an edge only counts as existing if its
                    // chainage matches to the last bit.
                    if (pX - pPoints[i].M == 0)
                    {
                        pInsertIndex = i;
                        return true;
                    }
                    if (pX - pPoints[i].M < 0)
                    {
                        pInsertIndex = i;
                        if (i == 0) isWithinSection = false;
                        return false;
                    }
                }
            }
            else isWithinSection = false;

            if (pInsertIndex == -1) isWithinSection = false;
            return false;
        }

        /// <summary>
        /// Mirrors isLPointExist: it scans from the lowest point to the end of the list. A pX
        /// beyond the last point gives false, index -1 and isWithinSection false, so no right edge
        /// is built.
        /// </summary>
        bool isRPointExist(int slotPosition, double pX, List<PointZM> pPoints, out int pInsertIndex, out bool isWithinSection)
        {
            isWithinSection = false;
            pInsertIndex = -1;
            if (pX <= pPoints[pPoints.Count - 1].M)
            {
                isWithinSection = true;
                for (int i = slotPosition; i < pPoints.Count; i++)
                {
                    if (pX - pPoints[i].M == 0)
                    {
                        pInsertIndex = i;
                        return true;
                    }
                    if (pX - pPoints[i].M < 0)
                    {
                        pInsertIndex = i;
                        return false;
                    }
                }
            }
            else isWithinSection = false;

            if (pInsertIndex == -1) isWithinSection = false;
             return false;
        }

        /// <summary>
        /// Linear interpolation of Z at pX on the line through (pX1, pZ1) and (pX2, pZ2). For pX 3
        /// between (2, 3) and (4, 1): (1-3)*(3-2)/(4-2)+3 = 2.
        /// </summary>
        double getZ(double pX, double pX1, double pZ1, double pX2, double pZ2)
        {
           double zNew = ((pZ2 - pZ1) * (pX - pX1) / (pX2 - pX1)) + pZ1;

           return zNew;
        }

        /// <summary>
        /// Reads the DEM layer, then resamples each line into a segment count and takes its Z
        /// values from the DEM. Returns null, which discards every section already processed, if
        /// the DEM read fails or if any single section breaks the limit or a conversion.
        /// </summary>
        Dictionary<string, List<PointZM>> _CutCrossSectionsOnDEM(Dictionary<string, List<PointZM>> pCrossSections)
        {
            Dictionary<string, List<PointZM>> pReturnSections = new Dictionary<string, List<PointZM>>();

            if (!_mapViewLayerService.ReadFile(_dem, 1))
                return null;

            try
            {
                _workItem.EventTopics["StatusUpdate"].Fire(this, new StatusInfoEventArgs(String.Format("start {0}", pCrossSections.Count * 10), false, TraceEventType.Information, -1, 100));

                foreach (string key in pCrossSections.Keys)
                {
                    List<PointZM> mPoints = pCrossSections[key];
                    int iSegments = _iNumSegments;

                    if (_method == CrsSegmentationMethod.MaxSegmentLength)
                    {
                        // The length is measured between the first two points only, so any later
                        // vertices do not count.
                        double lineLength = ToolUtil.GetDistance(mPoints[0], mPoints[1]);
                        _GetProjectionUnit();

                        // 1499 segments is the most allowed. With a max length of 10, any line
                        // longer than 14990 is rejected before the segment count is computed.
                        if (lineLength > (_maxLength * 1499))
                        {
                            MessageBox.Show(sError, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return null;
                        }

                        double pMaxLength, pLineLength;
                        // The values are turned into text and parsed back, and a parse failure is
                        // reported with the same limit message.
                        if (!double.TryParse(_maxLength.ToString(), out pMaxLength) || !double.TryParse(lineLength.ToString(), out pLineLength))
                        {
                            MessageBox.Show(sError, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return null;
                        }
                        double pNewSegment;
                        // The segment count is the ceiling of length over max length, converted to
                        // int through text. For example, a length of 95 with a max of 10 gives
                        // ceil(9.5) = 10 segments.
                        if (!double.TryParse((Math.Ceiling(lineLength / _maxLength)).ToString(), out pNewSegment) || !int.TryParse(pNewSegment.ToString(), out iSegments))
                        {
                            MessageBox.Show(sError, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return null;
                        }
                    }

                    // Counts below one, such as a PointsPerCrs of 1 or less in NumberSegments
                    // mode, are raised to a single segment.
                    if (iSegments < 1) iSegments = 1;
                    if (iSegments > 1499)
                    {
                        MessageBox.Show(sError, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return null;
                    }
                    // The line is resampled along M into iSegments segments, then Z values are
                    // taken from the DEM layer read above.
                    List<PointZM> seg = CrossSectionUtils.GetMDiscretizedLine(mPoints, iSegments);
                    CrossSectionUtils.ExtractZValues(_mapViewLayerService, seg, false);
                    // A section left with fewer than two points is dropped, so every list returned
                    // has at least two points.
                    if (seg.Count > 1)
                        pReturnSections[key] = seg;
                    _workItem.EventTopics["StatusUpdate"].Fire(this, new StatusInfoEventArgs("", false, TraceEventType.Information, -1, 100));

                }
            }
            finally
            {
                _workItem.EventTopics["StatusUpdate"].Fire(this, new StatusInfoEventArgs("finished", false, TraceEventType.Information, -1, 100));

            }
            return pReturnSections;
        }

        double _GetProjectionUnit()
        {
            return 0;
        }
    }
}
