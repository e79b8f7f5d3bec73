/*
 * Tests of the plug-in's entry point and of ICRProcessUnit.SetInputData: the creator must list
 * exactly one activity name, build that activity with two separate detector units, and give null
 * for a name it does not list. SetInputData, with its last argument true, must order the sources
 * by acquisition time and take the QC time and isotope from the earliest one, or from the
 * background when there are no sources.
 */
using System;
using System.Collections.Generic;
using NovelGeneralFactoryNS;
using NovelImageObjectNS;
using NovelQCIntrinsicCountRateCharacteristicActivityNS;
using Xunit;

public class PluginTests
{
    [Fact]
    public void HostCreatesTheActivityByItsListedName()
    {
        var creator = new DllMain().CreateGFCreator();
        string strName = Assert.Single(creator.GFClassList);
        Assert.Equal("NovelQCIntrinsicCountRateCharacteristicActivity", strName);

        var activity = Assert.IsType<NovelQCIntrinsicCountRateCharacteristicActivity>(creator.CreateObject(strName));
        Assert.NotNull(activity.Det1ProcessUnit);
        Assert.NotNull(activity.Det2ProcessUnit);
        Assert.NotSame(activity.Det1ProcessUnit, activity.Det2ProcessUnit);
        Assert.Null(creator.CreateObject("UnknownActivity"));
    }

    /// <summary>
    /// Sets only the date, time and radionuclide name; there are no frames or half-life.
    /// </summary>
    static NovelInstance Acquisition(string strTime, string strIsotope)
    {
        return new NovelInstance { AcquisitionDate = "20261201", AcquisitionTime = strTime, RadionuclideName = strIsotope };
    }

    [Fact]
    public void SetInputDataSortsSourcesByTimeAndTakesResultsFromTheEarliest()
    {
        var background = Acquisition("070000", "Bkg");
        var late = Acquisition("120000", "Late");
        var early = Acquisition("080000", "Tc99m");
        var middle = Acquisition("100000", "Mid");
        var unit = new ICRProcessUnit();

        unit.SetInputData(background, new List<NovelInstance> { late, early, middle }, 2, true);
        Assert.Equal(new[] { early, middle, late }, unit.ListInstance);
        // 08:00 comes from "early", which is first after sorting even though it was passed second.
        Assert.Equal(new DateTime(2026, 12, 1, 8, 0, 0), unit.ICRResults.dtQC);
        Assert.Equal("Tc99m", unit.ICRResults.strIsotope);

        // Without the time sort the series order is kept.
        unit.SetInputData(background, new List<NovelInstance> { late, early }, 1, false);
        // Passing false keeps the order the list was given in.
        Assert.Equal(new[] { late, early }, unit.ListInstance);

        unit.SetInputData(background, new List<NovelInstance>(), 1, true);
        // With no sources, the time and isotope come from the 07:00 background instance.
        Assert.Equal(new DateTime(2026, 12, 1, 7, 0, 0), unit.ICRResults.dtQC);
        Assert.Equal("Bkg", unit.ICRResults.strIsotope);
    }
}
