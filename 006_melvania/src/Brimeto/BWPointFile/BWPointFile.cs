using System;
using Brimeto.Native;

namespace Brimeto.BWPointFile
{
    public class BWPointFile
    {
        const float METER_TO_FEET = 3.28084f;
        const float FEET_TO_METER = 0.3048f;

        int nNumberColumns = 0;
        int nNumberRows = 0;
        bool bVerticalRaster = false;

        string sFilename;
        bool bUseMeter = false; // false == Feet, true == Meters
        double fRangeMax;

      /// <summary>
      /// Create scene file, Using x entries of file header
      /// 0 -> x = Range (assume feet),  1 -> x = co-elevation
      /// 4 -> x = Angle
      /// The co-elevation is taken from Row 0, so PutRow(0, colPointRaw[])
      /// Using Range: PutRow( 0, rowPointRaw->Feet())
      /// </summary>
      /// <param name="filename">file name to create</param>
      /// <param name="nSceneWidth">number of columns (elevation angles)</param>
      /// <param name="nSceneHeight">number of rows (horizontal) to create</param>
      /// <param name="bByColumn">true if RangePoints is changing fastest to horizontal</param>
      /// <returns>0 if failure or false</returns>
        public int CreateScene(string filename, int nSceneWidth, int nSceneHeight, bool bByColumn)
        {
            // Width and height are swapped into rows and columns here; the native call still gets
            // width and height as given.
            nNumberColumns = nSceneHeight;           // horizontal in surphaser metric points coordinates
            nNumberRows = nSceneWidth;               // vertical 
            sFilename = filename;
            bVerticalRaster = bByColumn;
            bUseMeter = true;
            fRangeMax = 100.0;
            try
            {
                // This overload always creates a meter scene with a range max of 100, in the
                // order given by bByColumn.
                int found = UnsafeNativeMethods.BWPAPI_CreateScene(filename, nSceneWidth, nSceneHeight, 100.0, true, bByColumn);
                return found;
            }
            catch (DllNotFoundException)
            {
                // A missing native DLL is reported as 0, the same as a native failure.
                return 0;
            }
        }

        /// <summary>
        /// Create scene file, Using x entries of file header
        /// 0 -> x = Range (assume feet),  1 -> x = co-elevation
        /// 4 -> x = Angle
        /// The co-elevation is taken from Row 0, so PutRow(0, colPointRaw[])
        /// Using Range: PutRow( 0, rowPointRaw->Feet())
        /// </summary>
        /// <param name="filename">file name to create</param>
        /// <param name="nSceneWidth">number of columns (elevation angles)</param>
        /// <param name="nSceneHeight">number of rows (horizontal) to create</param>
        /// <param name="bByColumn">@param bByColumn true if RangePoints is changing fastest to horizontal</param>
        /// <returns>0 if failure, or false</returns>
        public int CreateScene(string filename, int nSceneWidth, int nSceneHeight, bool bMeter, bool bByColumn)
        {
            nNumberColumns = nSceneHeight;           // horizontal in surphaser metric points coordinates
            nNumberRows = nSceneWidth;               // vertical 
            sFilename = filename;
            bVerticalRaster = bByColumn;
            bUseMeter = bMeter;
            // 100 m and 328.084 ft are the same range: 100 × 3.28084.
            if (bMeter)
                fRangeMax = 100.0;
            else
                fRangeMax = 328.084;

            try
            {
                int found = UnsafeNativeMethods.BWPAPI_CreateScene(filename, nSceneWidth, nSceneHeight, fRangeMax, bMeter, bByColumn);
                return found;
            }
            catch (DllNotFoundException)
            {
                return 0;
            }
        }

        /// <summary>
        /// Create scene file, Using x entries of file header
        /// 0 -> x = Range (assume feet),  1 -> x = co-elevation
        /// 4 -> x = Angle
        /// The co-elevation is taken from Row 0, so PutRow(0, colPointRaw[])
        /// Using Range: PutRow( 0, rowPointRaw->Feet())
        /// </summary>
        /// <param name="filename">file name to create</param>
        /// <param name="nSceneWidth">number of columns (elevation angles)</param>
        /// <param name="nSceneHeight">number of rows (horizontal) to create</param>
        /// <param name="RangeMax" default="328.084">range max in feet</param>
        /// <param name="bByColumn">@param bByColumn true if RangePoints is changing fastest to horizontal</param>
        /// <returns>0 if failure, or false</returns>
        public int CreateScene(string filename, int nSceneWidth, int nSceneHeight, double RangeMax, bool bMeter, bool bByColumn)
        {
            nNumberColumns = nSceneHeight;           // horizontal in surphaser metric points coordinates
            nNumberRows = nSceneWidth;               // vertical 
            sFilename = filename;
            bVerticalRaster = bByColumn;
            bUseMeter = bMeter;
            fRangeMax = RangeMax;

            try
            {
                // The range max is passed in the unit chosen by bMeter, with no conversion.
                int found = UnsafeNativeMethods.BWPAPI_CreateScene(filename, nSceneWidth, nSceneHeight, RangeMax, bMeter , bByColumn);
                return found;
            }
            catch (DllNotFoundException)
            {
                return 0;
            }
        }


      /// <summary>
      /// Put a complete row of intensities
      /// return true if certain rules are met
      /// </summary>
      /// <param name="rowIndex">row index or horizontal angle</param>
      /// <param name="pointBuffer">points in row order, 0 --> rows n-1</param>
      /// <returns>1 or success, 0 for error</returns>
      public int PutRow(int rowIndex, IntensityPoint[] pointBuffer)
      {
        try
        {
          int found = UnsafeNativeMethods.BWPAPI_PutRow(rowIndex, pointBuffer);
          return found;
        }
        catch (DllNotFoundException)
        {
          return 0;
        }
      }
      
      /// <summary>
      /// Put a complete column of intensities
      /// return true if certain rules are met
      /// </summary>
      /// <param name="colIndex"></param>
      /// <param name="pointBuffer"></param>
      /// <returns></returns>
        public int PutColumn(int colIndex, IntensityPoint[] pointBuffer)
        {
            try
            {
                int found = UnsafeNativeMethods.BWPAPI_PutColumn(colIndex, pointBuffer);
                return found;
            }
            catch (IndexOutOfRangeException)
            {
                return 0;
            }
            catch (DllNotFoundException)
            {
                return 0;
            }
        }

        /// <summary>
        /// Put a complete point, rows are horizontal, columns are vertical
        /// </summary>
        /// <param name="columnIndex"></param>
        /// <param name="rowIndex"></param>
        /// <param name="pointP">Point information at the row and column index</param>
        /// <returns>1 for success, 0 for error</returns>
        public int PutPoint(ref UInt16 columnIndex, ref UInt16 rowIndex,ref IntensityPoint pointP)
        {
            try
            {
                int found = UnsafeNativeMethods.BWPAPI_PutPoint(ref columnIndex,  ref rowIndex, ref pointP);
                return found;
            }
            catch (DllNotFoundException)
            {
                return 0;
            }
        }
        /// <summary>
        /// Adjust the intensity per the BW map file
        /// </summary>
        /// <returns>number of adjusted points</returns>
        public int NormalizeIntensities()
        {
            try
            {
                // Always returns 1; the native normalize routine is never called.
                return 1;
            }
            catch (DllNotFoundException)
            {
                return 0;
            }
        }
        /// <summary>
        /// Close  a bwp file
        /// </summary>
        /// <returns></returns>
        public int CloseScene()
        {
            try
            {
                int found = UnsafeNativeMethods.BWPAPI_CloseNewScene();
                return found;
            }
            catch (DllNotFoundException)
            {
                return 0;
            }
        }
        /// <summary>
        /// Save tzs to bmp image on disk
        /// </summary>
        /// <param name="tzsFile">tzs file name</param>
        /// <param name="imgFile">bmp image file name to saved</param>
        /// <returns></returns>
        public int SaveBitmapToFile(string tzsFile, string imgFile)
        {
            try
            {
                // The result of Open is ignored, so a failed open still goes on to the save and
                // close calls.
                UnsafeNativeMethods.BWPAPI_Open(tzsFile, false);
                int found = UnsafeNativeMethods.BWPAPI_SaveBitmapToFile(imgFile);
                // Close runs only if the save returns; a managed exception from the save skips it.
                UnsafeNativeMethods.BWPAPI_Close();
                return found;
            }
            catch (DllNotFoundException)
            {
                return 0;
            }
        }

    }

}
