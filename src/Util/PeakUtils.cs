/*
 * Turns parallel intensity and m/z arrays into fitted peaks, each with an apex m/z, an apex
 * intensity, and left and right half-widths at half maximum. CreatePeaks runs three stages.
 * Intensity maxima are located and given the valley index on each side; each apex's span is copied
 * out as a ScanFragment; each valid fragment is fitted. Interior apexes are refined by a
 * three-point Gaussian vertex, and half-max crossings come from linear interpolation. When no
 * crossing exists, the width falls back to half the fragment's m/z span, and very short or
 * zero-width peaks get a minimum width.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoAccess.Util;

public class PeakUtils
{
    /// <summary>
    /// Floor for half-widths, used for one-point fragments and whenever a computed side is exactly
    /// zero. Because it is a float widened to double, it equals about 0.0010000000475 rather than
    /// exactly 0.001.
    /// </summary>
    private const float MIN_SEMI_WIDTH = 0.001f;

    private static readonly ILog s_log = LogManager.GetLogger(typeof(PeakUtils));

    /// <summary>
    /// Equal length is checked first because both arrays are indexed together. Peak detection looks
    /// only at the intensities; the masses are only copied into fragments. The result can hold
    /// fewer peaks than maxima found, because extraction can skip spans and fitting drops invalid
    /// fragments.
    /// </summary>
    public static List<FittedPeak> CreatePeaks(double[] intensities, double[] masses)
    {
        if (intensities.Length != masses.Length)
        {
            throw new ThermoAccessException("Invalid value specified for peak creation; Should be same lenght");
        }

        var peakMinMaxIndexesList = DetectPeakMinMaxIndexes(intensities);
        var scanFragments = ExtractScanFragments(peakMinMaxIndexesList, intensities, masses);
        // A shorter fragment list means some apexes were skipped during extraction. The remaining
        // peaks are still fitted and returned.
        if(!scanFragments.Count.Equals(peakMinMaxIndexesList.Count))
        {
            s_log.Warn($"Not all Apex ({peakMinMaxIndexesList.Count}) were used for scan fragments ({scanFragments.Count})");
        }

        return ComputeFittedPeaks(scanFragments);
    }

    /// <summary>
    /// Produces at most one FittedPeak per fragment, in fragment order. The width path depends on
    /// fragment length and apex position. A failed interpolation falls back to the span estimate,
    /// and a zero span throws out of the whole call, so no peaks are returned.
    /// </summary>
    private static List<FittedPeak> ComputeFittedPeaks(List<ScanFragment> scanFragments)
    {
        var fittedPeaks = new List<FittedPeak>();

        foreach (var scanFragment in scanFragments)
        {
            var fittedPeak = new FittedPeak();

            // The apex accessors index the arrays with apexIndex unchecked, so this test must come
            // first. It requires non-empty arrays, equal lengths and an apex within range.
            if (!scanFragment.IsValid())
            {
                s_log.Warn("  --- !!!! Invalid scan fragment !");
            } 
            else
            {
                var apexIntensity = scanFragment.GetApexIntensity();
                fittedPeak.apexMoZ = scanFragment.GetApexMass();
                fittedPeak.apexIntensity = apexIntensity;

                var apexIndex = scanFragment.apexIndex;
                // Counts the points after the apex. A 5-point fragment with its apex at index 2
                // gives 5 - 3 = 2; zero means the apex is the last point.
                var rightFragmentSize = scanFragment.GetLenght() - (scanFragment.apexIndex + 1);
                
                const double HALF = 0.5;

                // Widths are measured at this level, e.g. an apex intensity of 1000 gives 500.
                var halfMaxIntensity = apexIntensity * HALF;

                if (scanFragment.GetLenght() >= 3)
                {
                    // Both neighbours exist here, so the three-point window apexIndex-1 to
                    // apexIndex+1 below stays inside the arrays.
                    if (apexIndex != 0 && rightFragmentSize != 0)
                    {
                        //compute new centroid-like value
                        double[] closest3MassesToApex = new double[3];
                        double[] closest3IntensitiesToApex = new double[3];

                        var idx3 = 0;
                        for (var curr = scanFragment.apexIndex - 1; curr <= scanFragment.apexIndex + 1; curr++)
                        {
                            closest3MassesToApex[idx3] = scanFragment.GetMasses()[curr];
                            closest3IntensitiesToApex[idx3] = scanFragment.GetIntensities()[curr];
                            idx3++;
                        }

                        // This replaces the sampled apex mass with the vertex of a Gaussian fitted
                        // through the apex and its two neighbours. The half-widths below are
                        // measured from this refined apex, or from the sampled apex mass when a
                        // zero neighbour leaves the fit without a finite vertex.
                        var centroidIsh = GaussianCentroidApex(closest3MassesToApex, closest3IntensitiesToApex);
                        fittedPeak.apexMoZ = double.IsFinite(centroidIsh) ? centroidIsh : scanFragment.GetApexMass();

                        try
                        {
                            // Each side walks outward from the apex to the first adjacent pair of
                            // points that brackets half max. If a side reaches the fragment's edge
                            // first, an exception is thrown and the catch below replaces both
                            // widths.
                            var leftHalfMassAtHalfMax = InterpolateXAtY(scanFragment.GetMasses(), scanFragment.GetIntensities(), scanFragment.apexIndex, -1, halfMaxIntensity);
                            var rightHalfMassAtHalfMax = InterpolateXAtY(scanFragment.GetMasses(), scanFragment.GetIntensities(), scanFragment.apexIndex, 1, halfMaxIntensity);

                            fittedPeak.leftHwhm = fittedPeak.apexMoZ - leftHalfMassAtHalfMax;
                            fittedPeak.rightHwhm = rightHalfMassAtHalfMax - fittedPeak.apexMoZ;
                        }
                        catch (Exception)
                        {
                            // Treats the fragment's whole m/z span as the full width and splits it
                            // evenly, e.g. masses 100.00 to 100.08 give 0.04 per side. A zero span
                            // would give zero widths, so it throws instead.
                            var halfMaxMozApprox = scanFragment.GetMasses().Last() - scanFragment.GetMasses().First();
                            if (halfMaxMozApprox == 0)
                            {
                                throw new ThermoAccessException("Half max moz approximation == 0");
                            }
                            fittedPeak.leftHwhm = halfMaxMozApprox * HALF;
                            fittedPeak.rightHwhm = halfMaxMozApprox * HALF;
                        }

                    }
                    else /* if (apexIndex == 0) || (rightFragmentSize == 0) */
                    {
                        // An edge apex has only one neighbour, so no Gaussian refinement is
                        // attempted and the sampled mass is kept.
                        fittedPeak.apexMoZ = scanFragment.GetApexMass();

                        // With the apex at index 0, only the right side has points, so its width
                        // is mirrored. A right crossing at 100.03 with the apex at 100.00 gives
                        // 0.03 on both sides.
                        if (apexIndex == 0)
                        {
                            //only extend left
                            try
                            {
                                var rightHalfMassAtHalfMax = InterpolateXAtY(scanFragment.GetMasses(), scanFragment.GetIntensities(), scanFragment.apexIndex, 1, halfMaxIntensity);

                                fittedPeak.rightHwhm = rightHalfMassAtHalfMax - fittedPeak.apexMoZ;
                                fittedPeak.leftHwhm = fittedPeak.rightHwhm;
                            }
                            catch (Exception)
                            {
                                var halfMaxMozApprox = scanFragment.GetMasses().Last() - scanFragment.GetMasses().First();
                                if (halfMaxMozApprox == 0)
                                {
                                    throw new ThermoAccessException("Half max moz approximation == 0");
                                }
                                fittedPeak.leftHwhm = halfMaxMozApprox * HALF;
                                fittedPeak.rightHwhm = halfMaxMozApprox * HALF;
                            }
                        }
                        else
                        {
                            //only extend right
                            try
                            {
                                // With the apex as the last point, only the left width can be
                                // measured, and it is copied to the right.
                                var leftHalfMassAtHalfMax = InterpolateXAtY(scanFragment.GetMasses(), scanFragment.GetIntensities(), scanFragment.apexIndex, -1, halfMaxIntensity);

                                fittedPeak.leftHwhm = fittedPeak.apexMoZ - leftHalfMassAtHalfMax;
                                fittedPeak.rightHwhm = fittedPeak.leftHwhm;
                            }
                            catch (Exception)
                            {
                                var halfMaxMozApprox = scanFragment.GetMasses().Last() - scanFragment.GetMasses().First();
                                if (halfMaxMozApprox == 0)
                                {
                                    throw new ThermoAccessException("Half max moz approximation == 0");
                                }
                                fittedPeak.leftHwhm = halfMaxMozApprox * HALF;
                                fittedPeak.rightHwhm = halfMaxMozApprox * HALF;
                            }
                        }
                    }
                }
                else /* if (scanFragment.GetLenght() < 3) */ 
                {
                    fittedPeak.apexMoZ = scanFragment.GetApexMass();
                    const double DEFAULT_HALF_WIDTH = MIN_SEMI_WIDTH;

                    //if less than 3 data points are provided compute a simple symmetric half-width
                    if (scanFragment.GetLenght() == 2)
                    {
                        // Two points: the distance from the apex to the first point serves both
                        // sides. Masses 100.00 and 100.02 with the apex at index 1 give 0.02,
                        // while an apex at index 0 gives 0, which is raised to the minimum below.
                        var halfWidth = Math.Abs(scanFragment.GetApexMass() - scanFragment.GetMasses().First());
                        fittedPeak.leftHwhm = halfWidth;
                        fittedPeak.rightHwhm = halfWidth;
                    }
                    else
                    {
                        // A single point has no neighbour to measure from, so the fixed minimum is
                        // used.
                        fittedPeak.leftHwhm = DEFAULT_HALF_WIDTH;
                        fittedPeak.rightHwhm = DEFAULT_HALF_WIDTH;
                    }
                }

                // A zero on either side resets both sides, discarding any non-zero width. Such a
                // zero can come from a two-point fragment whose apex is first, or from a crossing
                // that lands on the apex m/z.
                if (fittedPeak.leftHwhm == 0 || fittedPeak.rightHwhm == 0)
                {
                    fittedPeak.leftHwhm = MIN_SEMI_WIDTH;
                    fittedPeak.rightHwhm = MIN_SEMI_WIDTH;
                }

                // This test is true when apexMoZ is NaN or still the double.MinValue marker from
                // FittedPeak's constructor. Either way, the sampled apex mass is restored.
                if (!(fittedPeak.apexMoZ > double.MinValue))
                {
                    fittedPeak.apexMoZ = scanFragment.GetApexMass();
                }

                fittedPeaks.Add(fittedPeak);
            }
        }

        return fittedPeaks;
    }

    /**
     * Computes x-value to Y given pair of linear points: edge case if targetY === yn or yn1.
     */
    private static double InterpolateXAtY(double[] xData, double[] yData, int startIdx, int idxStep, double y)
    {
        // Returns the bracketing pair with the lower index first, or throws when no pair exists.
        // The exception is left to the caller's catch.
        var pointKeyValues = GetInterpolationPointsForY(xData, yData, startIdx, idxStep, y);

        var pn = pointKeyValues.First();
        var pn1 = pointKeyValues.Last();

        // An exact match returns that point's m/z. This also covers two equal intensities, so the
        // division below never sees a zero denominator.
        if (pn.Value.Equals(y))
        {
            return pn.Key;
        }
        if (pn1.Value.Equals(y))
        {
            return pn1.Key;
        }

        // For (100.0, 10) and (100.1, 2) at y = 5 this gives 100.0 + (5 − 10) × 0.1 / (2 − 10) =
        // 100.0625.
        return pn.Key + (y - pn.Value) * (pn1.Key - pn.Key) / (pn1.Value - pn.Value);
    }

    /// <summary>
    /// Steps from startIdx by idxStep and returns the first adjacent pair whose intensities enclose
    /// y, rising or falling, ends included. Both branches list the lower index first. The walk
    /// stops before passing either end of the arrays, and finding no pair throws
    /// ThermoAccessException.
    /// </summary>
    private static List<KeyValuePair<double, double>> GetInterpolationPointsForY(double[] xData, double[] yData, int startIdx, int idxStep, double y)
    {
        //looking for left side
        if (idxStep < 0)
        {
            for (var yDataPointIdx = startIdx; yDataPointIdx + idxStep >= 0; yDataPointIdx += idxStep)
            {
                if ((y >= yData[yDataPointIdx] && y <= yData[yDataPointIdx + idxStep]) ||
                        (y >= yData[yDataPointIdx + idxStep] && y <= yData[yDataPointIdx]))
                {
                    return new List<KeyValuePair<double, double>>
                                    {
                                            new (xData[yDataPointIdx + idxStep], yData[yDataPointIdx + idxStep]),
                                            new (xData[yDataPointIdx], yData[yDataPointIdx])
                                    };
                }
            }
        }
        //looking for right side
        else
        {
            for (var yDataPointIdx = startIdx; yDataPointIdx + idxStep < xData.Length; yDataPointIdx += idxStep)
            {
                if ((y >= yData[yDataPointIdx] && y <= yData[yDataPointIdx + idxStep]) ||
                        (y >= yData[yDataPointIdx + idxStep] && y <= yData[yDataPointIdx]))
                {
                    return new List<KeyValuePair<double, double>>
                                    {
                                            new (xData[yDataPointIdx], yData[yDataPointIdx]),
                                            new (xData[yDataPointIdx + idxStep], yData[yDataPointIdx + idxStep])
                                    };
                }
            }
        }

        throw new ThermoAccessException("Error getting InterpolationPointsForY !! ");
    }

    /**
    	 * Computes a centroid-like value given at least 3 local data points.
    	 *
    	 * @param xData
    	 *            array of m/z.
    	 * @param yData
    	 *            array of intensities.
    	 * @return computed centroid-like value.
    	 */
    private static double GaussianCentroidApex(double[] xData, double[] yData)
    {
        // The caller always passes the apex and its two neighbours; any other count throws.
        if (xData.Length != 3)
        {
            throw new ThermoAccessException("[gaussian centroid apex] failed");
        }

        var x1 = xData[0];
        var y1 = yData[0];
        var x2 = xData[1];
        var y2 = yData[1];
        var x3 = xData[2];
        var y3 = yData[2];

        // Taking logs turns a Gaussian into a parabola. These differences weight the closed-form
        // vertex of the parabola through the three (m/z, log intensity) points. A negative
        // intensity gives a NaN log, so the result is not finite.
        var e1 = Math.Log(y2) - Math.Log(y3);
        var e2 = Math.Log(y3) - Math.Log(y1);
        var e3 = Math.Log(y1) - Math.Log(y2);

        // The check is zero when the three (m/z, log intensity) points lie on a straight line,
        // such as three equal intensities. No vertex exists then.
        var check = e1 * x1 + e2 * x2 + e3 * x3;
        if (check != 0)
        {
            // For m/z 99, 100, 101 and intensities 1, 2, 2: e1 = 0, e2 = ln 2, e3 = −ln 2, and
            // check = −ln 2. This gives 0.5 × (−201 ln 2) / (−ln 2) = 100.5, midway between the
            // equal tops. Intensities 1, 2, 1 give 100.
            return 0.5 * (e1 * Math.Pow(x1, 2) + e2 * Math.Pow(x2, 2) + e3 * Math.Pow(x3, 2)) / check;
        }

        s_log.Warn("Function gaussianCentroidApex returned an average value to avoid a division by zero !");
        // Falls back to the mean of the three m/z values.
        return (x1 + x2 + x3) / 3;
    }

    /// <summary>
    /// Copies each apex's span out of the full arrays into its own ScanFragment and records where
    /// the apex sits inside it. The span's shape depends on which valleys were found. Apexes whose
    /// span would be empty are skipped.
    /// </summary>
    private static List<ScanFragment> ExtractScanFragments(List<PeakMinMaxIndexes> allPeakIndexes, double[] intensities, double[] masses)
    {
        var scanFragments = new List<ScanFragment>();

        foreach (var peakIndexes in allPeakIndexes)
        {
            var scanFragment = new ScanFragment();
            var massPeak = new List<double>();
            var intensityPeak = new List<double>();
            var newApexIndex = -1;

            // A missing left valley happens only when the apex is index 0. The span runs from the
            // apex to the right valley inclusive, so the apex is the fragment's first point.
            if (peakIndexes.IsMissingOnlyLeft())
            {
                // As for a peak with both minima, the right minimum is clamped to the last valid
                // index and one is added so the loop includes it.
                var foundRightMinIndex = Math.Min(peakIndexes.rightMinIndex, masses.Length - 1) + 1;
                if (foundRightMinIndex <= peakIndexes.apexIndex)
                {
                    continue;
                }

                //look for a better nearest-right-neighbor approximation
                for (var curr = peakIndexes.apexIndex; curr < foundRightMinIndex; curr++)
                {
                    massPeak.Add(masses[curr]);
                    intensityPeak.Add(intensities[curr]);
                }

                newApexIndex = 0;
            }
            else if (peakIndexes.IsMissingOnlyRight())
            {
                // A missing right valley happens only when the apex is the last index. The span
                // runs from the left valley through the apex, which becomes the fragment's last
                // point.
                var foundLeftMinIndex = Math.Max(peakIndexes.leftMinIndex, 0);
                var foundRightMinIndex = Math.Min(peakIndexes.apexIndex + 1, masses.Length);

                if (foundRightMinIndex <= foundLeftMinIndex)
                {
                    continue;
                }

                for (var curr = foundLeftMinIndex; curr < foundRightMinIndex; curr++)
                {
                    massPeak.Add(masses[curr]);
                    intensityPeak.Add(intensities[curr]);
                }
                newApexIndex = foundRightMinIndex - 1;
            }
            else if (peakIndexes.IsMissingBothLeftRight())
            {
                // Both valleys are missing only when the apex is both the first and last index,
                // and then no fragment is built.
                continue;
            }
            else
            {
                var foundRightMinIndex = Math.Min(peakIndexes.rightMinIndex, masses.Length - 1) + 1;
                var foundLeftMinIndex = Math.Max(peakIndexes.leftMinIndex, 0);

                if (foundRightMinIndex <= foundLeftMinIndex)
                {
                    continue;
                }

                // Converts the apex from an array index to a fragment index. A left valley at 4
                // and an apex at 6 give an apex index of 2.
                var peakInternalIndex = 0;
                for (var ii = foundLeftMinIndex; ii < foundRightMinIndex; ii++)
                {
                    if (ii == peakIndexes.apexIndex)
                    {
                        newApexIndex = peakInternalIndex;
                    }

                    peakInternalIndex++;
                    massPeak.Add(masses[ii]);
                    intensityPeak.Add(intensities[ii]);
                }
            }

            scanFragment.SetIntensities(intensityPeak.ToArray());
            scanFragment.SetMasses(massPeak.ToArray());
            scanFragment.apexIndex = newApexIndex;

            scanFragments.Add(scanFragment);
        }

        return scanFragments;
    }

    /// <summary>
    /// Find the maxima given a threshold.
    /// </summary>
    private static int[] FindLocalMaxima(double[] points, float threshold)
    {
        var localMaximaIndices = new List<int>();
        for (var idx = 0; idx < points.Length; ++idx)
        {
            // Each end point compares only with its single neighbour. Interior points must be
            // strictly higher than both neighbours, so a flat top of equal values yields no
            // maximum.
            if (idx == 0) // first point
            {
                if (points[idx + 1] < points[idx])
                {
                    if (points[idx] > threshold)
                    {
                        localMaximaIndices.Add(idx);
                    }
                }
            }
            else if (idx == points.Length - 1 && points[idx] > threshold) // last point
            {
                if (points[idx - 1] < points[idx])
                {
                    localMaximaIndices.Add(idx);
                }
            }
            else
            {
                // For [0, 5, 3, 4, 1] this finds indexes 1 and 3. Index 0 fails because its
                // neighbour 5 is higher, and index 4 fails because 4 is higher.
                if ((points[idx - 1] < points[idx]) && (points[idx + 1] < points[idx]))
                {
                    if (points[idx] > threshold)
                    {
                        localMaximaIndices.Add(idx);
                    }
                }
            }
        }
        return localMaximaIndices.ToArray();
    }

    /// <summary>
    /// For each maximum, walks outward on each side while intensities fall or stay level. The walk
    /// stops before a rise or a zero, and the point where it stops is the valley. The immediate
    /// neighbour always starts as the valley, even when it is zero. For [0, 5, 3, 4, 1], apex 1
    /// gets valleys 0 and 2 and apex 3 gets 2 and 4, so the peaks share index 2.
    /// </summary>
    private static List<PeakMinMaxIndexes> DetectPeakMinMaxIndexes(double[] points)
    {
        var peakMinMaxIndexes = new List<PeakMinMaxIndexes>();
        // Any maximum above -1e9 is accepted, so no real intensity floor is applied here.
        var maximaIndexes = FindLocalMaxima(points, -1e9f);

        foreach (var maximaIdx in maximaIndexes)
        {
            var leftMinIdx = Math.Max(maximaIdx - 1, 0);

            for (var i = maximaIdx - 2; i >= 0; --i)
            {
                // Equal intensity continues the walk, so a level stretch joins the valley. A zero
                // ends the walk and is not included.
                if (points[i] > points[leftMinIdx] || points[i] == 0)
                {
                    break;
                }
                leftMinIdx = i;
            }

            var rightMinIdx = Math.Min(maximaIdx + 1, points.Length - 1);

            for (var i = maximaIdx + 2; i < points.Length; ++i)
            {
                if (points[i] > points[rightMinIdx] || points[i] == 0)
                {
                    break;
                }
                rightMinIdx = i;
            }

            var indexes = new PeakMinMaxIndexes(maximaIdx);

            // leftMinIdx equals the apex only at index 0, and rightMinIdx only at the last index.
            // In those cases that side keeps −1 to mark it missing.
            if (leftMinIdx != maximaIdx)
            {
                indexes.leftMinIndex = leftMinIdx;
            }
            if (rightMinIdx != maximaIdx)
            {
                indexes.rightMinIndex = rightMinIdx;
            }

            peakMinMaxIndexes.Add(indexes);
        }

        return peakMinMaxIndexes;
    }

    /// <summary>
    /// Holds an apex index and its valley indexes, with −1 marking a side without a valley. The
    /// IsMissing tests choose which span ExtractScanFragments builds.
    /// </summary>
    private class PeakMinMaxIndexes
    {
        internal int leftMinIndex { get; set; }
        internal int rightMinIndex { get; set; }
        internal int apexIndex { get; set; }

        public PeakMinMaxIndexes(int max)
        {
            apexIndex = max;
            leftMinIndex = -1;
            rightMinIndex = -1;
        }

        internal bool IsMissingOnlyLeft()
        {
            return leftMinIndex < 0 && rightMinIndex >= 0;
        }

        internal bool IsMissingOnlyRight()
        {
            return rightMinIndex < 0 && leftMinIndex >= 0;
        }

        internal bool IsMissingBothLeftRight()
        {
            return rightMinIndex < 0 && leftMinIndex < 0;
        }
    }

    /// <summary>
    /// Half-widths are m/z distances from apexMoZ to each half-maximum point. The constructor's
    /// double.MinValue values mark fields that fitting has not yet set.
    /// </summary>
    public class FittedPeak
    {
        public double apexMoZ { get; set; }
        public double apexIntensity { get; set; }
        public double leftHwhm { get; set; }
        public double rightHwhm { get; set; }

        public FittedPeak()
        {
            leftHwhm = rightHwhm = 0;
            apexMoZ = double.MinValue;
            apexIntensity = double.MinValue;
        }
    }

    /// <summary>
    /// Holds one peak's m/z and intensity span and the apex position within it. The setters replace
    /// null with an empty array, so IsValid decides usability. The apex accessors index with
    /// apexIndex unchecked, so callers test IsValid first.
    /// </summary>
    private class ScanFragment
    {
        public int apexIndex { get; set; }
        private double[] _masses;
        private double[] _intensities;

        public ScanFragment()
        {

            _masses = Array.Empty<double>();
            _intensities = Array.Empty<double>();

            apexIndex = -1;
        }

        public double[] GetMasses()
        {
            return _masses;
        }

        public void SetMasses(double[] masses)
        {
            _masses = masses ?? Array.Empty<double>();
        }

        public double[] GetIntensities()
        {
            return _intensities;
        }

        public void SetIntensities(double[] intensities)
        {
            _intensities = intensities ?? Array.Empty<double>();
        }

        public double GetApexIntensity()
        {
            return _intensities[apexIndex];
        }

        public double GetApexMass()
        {
            return _masses[apexIndex];
        }

        /// <summary>
        /// Length comes from the masses alone; IsValid is what requires the intensities to match
        /// it.
        /// </summary>
        public int GetLenght()
        {
            return _masses.Length;
        }

        public bool IsEmpty()
        {
            return _masses.Length == 0 || _intensities.Length == 0;
        }

        public bool IsValid()
        {
            return !IsEmpty() &&
                _masses.Length.Equals(_intensities.Length) &&
                apexIndex >= 0 &&
                apexIndex < _masses.Length;
        }
    }
}
