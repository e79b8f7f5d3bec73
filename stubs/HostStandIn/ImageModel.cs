// Stand-in for the host's image model (the maker's, not to be had): in-memory NM objects that a host
// fills with frames, detectors, times and radionuclide data.
using System;
using System.Collections.Generic;
using System.Linq;

namespace NovelImageObjectNS
{
    public class NovelStudy
    {
        public List<NovelSeries> Series { get; } = new List<NovelSeries>();

        public long GetSeriesCount()
        {
            return Series.Count;
        }

        public NovelSeries GetSeriesAt(int nIndex)
        {
            return Series[nIndex];
        }
    }

    public class NovelSeries
    {
        public List<NovelInstance> Instances { get; } = new List<NovelInstance>();

        public int GetInstanceCount()
        {
            return Instances.Count;
        }

        public NovelInstance GetInstanceAt(int nIndex)
        {
            return Instances[nIndex];
        }
    }

    public class NovelInstance
    {
        public string SOPInstanceUID { get; set; } = "";
        public ushort Width { get; set; }
        public ushort Height { get; set; }
        // DICOM text: date as yyyyMMdd, time as HHmmss with an optional fraction.
        public string AcquisitionDate { get; set; } = "";
        public string AcquisitionTime { get; set; } = "";
        public string RadionuclideName { get; set; } = "";
        // Seconds, as DICOM text.
        public string RadionuclideHalfLife { get; set; } = "0";
        public List<NovelFrame> Frames { get; } = new List<NovelFrame>();
        public DicomFileAPI.NMDetectorModule nMDetectorModule { get; } = new DicomFileAPI.NMDetectorModule();
        public DicomFileAPI.NMImageModule nMImageModule { get; } = new DicomFileAPI.NMImageModule();
        // An IDicomFileNMDynamic for a dynamic acquisition.
        public object DcmFileObj { get; set; }

        public int GetFrameCount()
        {
            return Frames.Count;
        }

        /// <summary>
        /// The frames whose NM frame vectors match every argument that is not -1.
        /// </summary>
        public List<NovelFrame> GetFrame_NM(int nEnergyWindow, int nDetector, int nPhase, int nRotation, int nRRInterval,
            int nTimeSlot, int nSlice, int nAngularView, int nTimeSlice)
        {
            int[] arrWanted = { nEnergyWindow, nDetector, nPhase, nRotation, nRRInterval, nTimeSlot, nSlice, nAngularView, nTimeSlice };
            return Frames.Where(frame => Enumerable.Range(0, arrWanted.Length)
                .All(i => arrWanted[i] == -1 || arrWanted[i] == frame.FrameVector[i])).ToList();
        }
    }

    public class NovelFrame
    {
        private readonly Array m_pixelData;

        public NovelFrame(Array pixelData, params int[] frameVector)
        {
            m_pixelData = pixelData;
            Array.Copy(frameVector, FrameVector, Math.Min(frameVector.Length, FrameVector.Length));
        }

        // Energy window, detector, phase, rotation, R-R interval, time slot, slice, angular view,
        // time slice.
        public int[] FrameVector { get; } = new int[9];

        public T[] GetPixelData<T>()
        {
            return m_pixelData as T[];
        }
    }
}

namespace DicomFileAPI
{
    public class NMDetectorItem
    {
    }

    public class NMDetectorModule
    {
        public List<NMDetectorItem> listDetectorInfoSQ { get; } = new List<NMDetectorItem>();
    }

    public class NMImageModule
    {
        // Milliseconds, as DICOM text.
        public string ActualFrameDuration { get; set; } = "0";
    }
}

namespace DicomFileAPI.NM
{
    public interface IDicomFileNMDynamic
    {
        NMPhaseModule fodicomNMPhaseModule { get; }
    }

    public class DicomFileNMDynamic : IDicomFileNMDynamic
    {
        public NMPhaseModule fodicomNMPhaseModule { get; } = new NMPhaseModule();
    }

    public class NMPhaseModule
    {
        public List<NMPhaseItem> PhaseInfoSQ { get; } = new List<NMPhaseItem>();

        public List<NMPhaseItem> GetPhaseInfoSQ()
        {
            return PhaseInfoSQ;
        }
    }

    /// <summary>
    /// One phase of a dynamic acquisition; times in milliseconds, as DICOM text.
    /// </summary>
    public class NMPhaseItem
    {
        public int NumberOfFramesInPhase { get; set; }
        public string PhaseDelay { get; set; } = "0";
        public string ActualFrameDuration { get; set; } = "0";
        public string PauseBetweenFrames { get; set; } = "0";
    }
}
