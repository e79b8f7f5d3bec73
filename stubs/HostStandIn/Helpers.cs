// Stand-in for the host's helper libraries (the maker's, not to be had): DICOM values of an instance,
// INI settings (parsed by the ini-parser-netstandard package) and the algorithm template folder.
using System;
using System.Globalization;
using IniParser;
using IniParser.Model;
using NovelImageObjectNS;

namespace Utils2020
{
    public class utils
    {
        /// <summary>
        /// Frame duration in whole milliseconds.
        /// </summary>
        public static int getActualFrameDuration(NovelInstance inst)
        {
            return int.Parse(inst.nMImageModule.ActualFrameDuration, CultureInfo.InvariantCulture);
        }

        public static DateTime getAcquisitionDateTime(NovelInstance inst)
        {
            DateTime dtDate = DateTime.ParseExact(inst.AcquisitionDate, "yyyyMMdd", CultureInfo.InvariantCulture);
            string strTime = inst.AcquisitionTime.PadRight(6, '0');
            TimeSpan tsTime = new TimeSpan(int.Parse(strTime.Substring(0, 2)), int.Parse(strTime.Substring(2, 2)), 0)
                + TimeSpan.FromSeconds(double.Parse(strTime.Substring(4), CultureInfo.InvariantCulture));
            return dtDate + tsTime;
        }
    }
}

namespace ShareLibraryWPF
{
    public class DcmFun
    {
        /// <summary>
        /// The instance's radionuclide half-life in seconds; its name goes back through strIsotope.
        /// </summary>
        public static float GetIsotopHalfLifeToS(NovelInstance inst, ref string strIsotope)
        {
            strIsotope = inst.RadionuclideName;
            return float.Parse(inst.RadionuclideHalfLife, CultureInfo.InvariantCulture);
        }
    }
}

namespace NovelSettings_ININS
{
    public class NovelSettings_INI
    {
        private IniData m_iniData = new IniData();

        /// <summary>
        /// Reads the file; false when it is missing or unreadable. The other two arguments are not
        /// used by this stand-in.
        /// </summary>
        public bool Load(string strFileName, bool bFlag, object tag)
        {
            try
            {
                m_iniData = new FileIniDataParser().ReadFile(strFileName);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The value's comma-separated parts, or { strDefault } when the key is missing.
        /// </summary>
        public string[] GetProfileString(string strSection, string strKey, string strDefault)
        {
            string strValue = m_iniData.Sections.ContainsSection(strSection) ? m_iniData[strSection][strKey] : null;
            if (strValue == null)
            {
                return new string[] { strDefault };
            }
            return strValue.Split(',');
        }
    }
}

namespace NovelPathHelper
{
    public class AlgorithmHelper
    {
        // Relative to the host's working folder, like the plug-in's own ..\Config\ paths.
        public static string AlgorithmNEMA_TemplatesPath
        {
            get { return @"..\Config\AlgorithmNEMA_Templates"; }
        }
    }
}
