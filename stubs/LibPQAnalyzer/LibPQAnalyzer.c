/* Stand-in for the in-house native power-quality library LibPQAnalyzer.dll, which cannot be had.
 * Only the functions LibTestCalc's PQAnalyzer wrappers call: cycle positions from zero crossings,
 * the fundamental frequency, powers with RMS values, and harmonic amplitudes.
 * Built as libLibPQAnalyzer.so (Mono finds it for "LibPQAnalyzer.dll") by build.sh. */
#include <math.h>
#include <stdint.h>
#include <stdlib.h>

typedef struct
{
    uint32_t samp_rate;         /* samples per second */
    uint32_t fd_frq_max;        /* highest fundamental searched (Hz): sets the shortest half cycle */
    double fd_dev_lmt;          /* cycles further than this (Hz) from the mean frequency are dropped */
    double harmonic_cal_width;  /* frequency step (Hz) of the spectrum the harmonics are read from */
} DATA_ATTR_C;

/* Zero crossings, both directions: index of the last sample of each half cycle. A crossing
 * closer than half the shortest period to the one before it is taken as noise. */
static int zero_crossings(const DATA_ATTR_C *attr, const double *data, uint32_t n, int64_t *pos, int max_pos)
{
    int count = 0;
    double min_gap = attr->fd_frq_max > 0 ? (double)attr->samp_rate / attr->fd_frq_max / 2 : 0;
    int64_t last = -1;
    uint32_t i;
    for (i = 1; i < n && count < max_pos; i++)
    {
        if ((data[i - 1] < 0) != (data[i] < 0) && (last < 0 || i - 1 - last >= min_gap))
        {
            last = i - 1;
            pos[count++] = last;
        }
    }
    return count;
}

/* Rising crossings at sub-sample precision. Returns their number. */
static int rising_crossings(const DATA_ATTR_C *attr, const double *data, uint32_t n, double **times)
{
    int64_t *pos = malloc(sizeof(int64_t) * (n > 0 ? n : 1));
    int count = zero_crossings(attr, data, n, pos, (int)n);
    int rising = 0;
    int k;
    *times = malloc(sizeof(double) * (count > 0 ? count : 1));
    for (k = 0; k < count; k++)
    {
        int64_t i = pos[k];
        if (data[i] < 0)
        {
            (*times)[rising++] = i + data[i] / (data[i] - data[i + 1]);
        }
    }
    free(pos);
    return rising;
}

int CalcCyclePos(DATA_ATTR_C *pDataAttr, double *pData, uint32_t nDataSize, int64_t *cyclePos, int nMaxCyclePos, int *nCyclePos)
{
    *nCyclePos = zero_crossings(pDataAttr, pData, nDataSize, cyclePos, nMaxCyclePos);
    return 0;
}

int CalcFundHarmonicFreq(DATA_ATTR_C *pDataAttr, double *pData, uint32_t nDataSize, double *pFdFreq, double *pfdStddiv)
{
    double *t;
    int n = rising_crossings(pDataAttr, pData, nDataSize, &t);
    double sum = 0, mean, kept = 0, ksum = 0, ksq = 0;
    int k;
    if (n < 2)
    {
        free(t);
        return -1;
    }
    for (k = 1; k < n; k++)
    {
        sum += pDataAttr->samp_rate / (t[k] - t[k - 1]);
    }
    mean = sum / (n - 1);
    for (k = 1; k < n; k++)
    {
        double f = pDataAttr->samp_rate / (t[k] - t[k - 1]);
        if (fabs(f - mean) <= pDataAttr->fd_dev_lmt)
        {
            kept++;
            ksum += f;
            ksq += f * f;
        }
    }
    free(t);
    if (kept == 0)
    {
        return -1;
    }
    *pFdFreq = ksum / kept;
    *pfdStddiv = sqrt(fmax(ksq / kept - *pFdFreq * *pFdFreq, 0));
    return 0;
}

int cal_power(double *dU, double *dI, uint32_t dLen, double *apparentPow, double *activePow, double *reactivePow, double *urms, double *irms)
{
    double uu = 0, ii = 0, ui = 0;
    uint32_t k;
    if (dLen == 0)
    {
        return -1;
    }
    for (k = 0; k < dLen; k++)
    {
        uu += dU[k] * dU[k];
        ii += dI[k] * dI[k];
        ui += dU[k] * dI[k];
    }
    *urms = sqrt(uu / dLen);
    *irms = sqrt(ii / dLen);
    *activePow = ui / dLen;
    *apparentPow = *urms * *irms;
    *reactivePow = sqrt(fmax(*apparentPow * *apparentPow - *activePow * *activePow, 0));
    return 0;
}

/* Amplitude of each order 1..nRequestOrder, read over the whole cycles between the first and the
 * last rising crossing at the spectrum line (harmonic_cal_width apart) nearest order x fundamental. */
int CalcHarmonic(DATA_ATTR_C *pDataAttr, double *pData, uint32_t nDataSize, double *pHarmonic, uint16_t nRequestOrder, double *freq)
{
    double stddev, *t;
    int n, begin, end, order, k;
    if (CalcFundHarmonicFreq(pDataAttr, pData, nDataSize, freq, &stddev) != 0)
    {
        return -1;
    }
    n = rising_crossings(pDataAttr, pData, nDataSize, &t);
    begin = (int)ceil(t[0]);
    end = (int)ceil(t[n - 1]);
    free(t);
    for (order = 1; order <= nRequestOrder; order++)
    {
        double f = order * *freq, re = 0, im = 0;
        if (pDataAttr->harmonic_cal_width > 0)
        {
            f = round(f / pDataAttr->harmonic_cal_width) * pDataAttr->harmonic_cal_width;
        }
        for (k = begin; k < end; k++)
        {
            double w = 2 * M_PI * f * k / pDataAttr->samp_rate;
            re += pData[k] * cos(w);
            im += pData[k] * sin(w);
        }
        pHarmonic[order - 1] = 2 * sqrt(re * re + im * im) / (end - begin);
    }
    return 0;
}
