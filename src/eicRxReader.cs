/*
 * Turns one prescription layer from a spatial catalog into a shapefile. The constructor keeps the
 * layer's folder, file name, key and name, and builds a table from encoded bytes to rates. The
 * conversion reads the grid size and geometry from the ".fdShape" header. It then builds a raster
 * surface through the FODM factory and summary objects, fills each cell from the byte grid in
 * ".fdData" and exports the surface. Both public conversion methods funnel into the internal one,
 * which the collection calls with a progress callback and the reader's position.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml;
using System.IO;
using System.Diagnostics;

using TorraNor.COM.UOM;
using TorraNor.COM.FODM;

namespace TorraNor.FODDs.eicSub2404
{
	/// <summary>
	/// Summary description for eicRxReader.
	/// </summary>
	[System.Serializable]
	[ProgId("eicSub2404.eicRxReader")]
	[Guid("127A44E2-A3C3-406c-9B6A-ECD5C91B8A56")]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public class eicRxReader : _eicRxReader
    {
        #region Variables
        /// <summary>
        /// Factory object created for each reader when the instance is built; it supplies both the
        /// coordinate projection and the final shapefile export.
        /// </summary>
        IfoFactory GIS = (IfoFactory)Common.CreateObject("FODM.foFactory");

        private string _eridFolder = "";
        private string _filename = "";
        private string _key = "";
        private string _name = "";
        /// <summary>
        /// Lookup from the byte stored for each cell in the data file to the rate written into the
        /// surface; only the constructor fills it.
        /// </summary>
        private Dictionary<byte, double> _rates = new Dictionary<byte, double>();

        #endregion

        #region Constructors
        public eicRxReader(string eridFolder, XmlNode prescription)
		{
            _eridFolder = eridFolder;
            _filename = Common.XML_ValueFromAttribute("fileName", prescription, "").ToString();
            _key = Common.XML_ValueFromAttribute("erid", prescription, "").ToString();
            _name = Common.XML_ValueFromAttribute("name", prescription, "").ToString();

            byte rateByte;
            double rateDouble;

            foreach (XmlNode prescriptionnode in prescription.ChildNodes)
            { 
                if (prescriptionnode.Name.Equals("PrescriptionDataValue"))
                {
                    foreach (XmlNode prescriptiondatanode in prescriptionnode.ChildNodes)
                    {
                        if (prescriptiondatanode.Name.Equals("ValueLookup"))
                        {
                            // Rates are parsed with the invariant culture, so "12.5" reads the
                            // same under any locale; Add throws when two ValueLookup entries share
                            // an encoded value, so a duplicate makes the constructor fail.
                            rateByte = Convert.ToByte(Common.XML_ValueFromAttribute("encodedValue", prescriptiondatanode, "0" ));
                            rateDouble = Convert.ToDouble(Common.XML_ValueFromAttribute("value", prescriptiondatanode, "0.0"),System.Globalization.NumberFormatInfo.InvariantInfo);
                            _rates.Add( rateByte, rateDouble );
                        }
                    }
                }
            }
		}
		#endregion

		#region Properties
        public string Key { get { return _key; } }
        public string Name { get { return _name; } }
        public string Filename { get { return _filename; } }
        /// <summary>
        /// Path without extension; the conversion appends ".fdShape" and ".fdData" to it to locate
        /// the two input files.
        /// </summary>
        public string FullPath { get { return _eridFolder + "\\" + _filename;  } }
        public string Folder { get { return _eridFolder; } }
		#endregion

		#region Methods
        /// <summary>
        /// Writes the shapefile beside its source files, under the same base name.
        /// </summary>
        public bool ConvertToShapefileInFolder()
        {
            return ConvertToShapefile(Folder, Filename);
        }
        public bool ConvertToShapefile(string targetFolder, string targetFilename)
        {
            return ConvertToShapefileWithProgress(targetFolder, targetFilename, null, 0);
        }
        /// <summary>
        /// readerCount is the reader's position in the collection and shifts progress by 100 per
        /// reader; any exception is written to debug output and turned into a false result.
        /// </summary>
        internal bool ConvertToShapefileWithProgress(string targetFolder, string targetFilename, IfoCallBack callback, double readerCount)
        { 
            BinaryReader cellReader = null;
            try
            {
                IfoSummary3 summary = (IfoSummary3)Common.CreateObject("FODM.foSummary");

                //Open .DataFile
                FileStream dataFile = new FileStream( FullPath + ".fdShape", FileMode.Open);
                cellReader = new BinaryReader(dataFile);

                //Skip Headers
                cellReader.ReadBytes(32);

                //Read HeaderLines
                int lineCount = cellReader.ReadInt32();
                // After the 32 skipped bytes, the header holds two 32-bit counts followed by four
                // doubles, read in this order; cellCount is the number of cells on each line.
                int cellCount = cellReader.ReadInt32();
                double cellWidthX = cellReader.ReadDouble();
                double cellWidthY = cellReader.ReadDouble();
                double topLeftLat = cellReader.ReadDouble();
                double topLeftLon = cellReader.ReadDouble();

                //Close headers
                cellReader.Close();

                //Calculate actual widths
                double cellLeftLat = 0;
                double cellLeftLon = 0;
                GIS.ProjectLLtoXY(topLeftLon, cellWidthY, topLeftLat, cellWidthX, ref cellLeftLat, ref cellLeftLon);

                // The two projected results are treated as total extents and spread evenly over
                // the grid: with 500 and 300 returned for 100 cells and 60 lines, each cell
                // measures 5 by 5.
                double cellWidthUnitX = cellLeftLat / cellCount;
                double cellWidthUnitY = cellLeftLon / lineCount;

                //Create the target surface
                IfoRxSurface targetSurface = summary.Rxs.CreateRxSurface(Key, Name, "", "", cellCount, lineCount, cellWidthUnitX, cellWidthUnitY, topLeftLon, cellWidthY);
                // A single nominal value layer receives every rate; Initialize follows the layer
                // definition and precedes any cell write.
                IfoRxValue targetValue = targetSurface.CreateValue("Value", "Value", FODM_RxTypes.RT_Nominal, "", 2, MPS_UOM_Units.DIS_Count, 0, 0, FODM_CellValueMethods.CVM_Nearest, true);
                targetSurface.Initialize();

                //Write summary to shape
                dataFile = new FileStream(FullPath + ".fdData", FileMode.Open);
                cellReader = new BinaryReader(dataFile);
                // The data file has an 80-byte header, then one byte per cell, line by line, with
                // cellCount bytes per line; a file shorter than lineCount times cellCount bytes
                // makes ReadByte throw, and the method returns false.
                cellReader.ReadBytes(80);

                for (int lineNo = 0; lineNo < lineCount; lineNo++)
                {
                    if ( callback!=null ) callback.Progress(readerCount * 100 + ((double)(lineNo * 100) / lineCount));

                    for (int cellNo = 0; cellNo < cellCount; cellNo++)
                    {
                        byte productByte = cellReader.ReadByte();

                        targetSurface.MoveToCell(cellNo, lineNo);
                        targetSurface.Edit();
                        // Byte 255 marks a cell outside the field, which gets no rate.
                        if ( productByte==255)
                        {
                            targetSurface.IsOutOfField = true;
                        }
                        else
                        {
                            targetSurface.IsOutOfField = false;
                            double rate;
                            // A code missing from the table leaves rate at 0, so unknown codes are
                            // written as zero instead of failing.
                            _rates.TryGetValue(productByte, out rate);
                            targetValue.Value = rate;
                        }
                        
                        targetSurface.Update();
                    }
                }
                cellReader.Close();

                //Save surface as Shape file
                Directory.CreateDirectory(targetFolder);
                // CreateDirectory does nothing if the folder already exists.
                GIS.ConvertRxToShapefile(targetFolder + "\\" + targetFilename, (IfoRx)targetSurface);

                return true;
            }
            catch (System.Exception e)
            {
                Debug.WriteLine(e.Message + "\r" + targetFolder + "\\" + targetFilename + "\r" + e.StackTrace);
                return false;
            }
            finally
            {
                // A read that throws leaves its file open; it is closed here.
                if (cellReader != null) cellReader.Close();
            }
        }
        #endregion

    }
}
