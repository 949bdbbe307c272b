/*
 * Computes in-place fast Fourier transforms of a real sample block by treating the array as
 * length/2 interleaved complex values. A forward RealTransform runs ComplexTransform first and
 * then separates the two interleaved spectra. An inverse transform mirrors this: it does the
 * separation first and calls ComplexTransform last. Both methods step their twiddle factors with a
 * trigonometric recurrence rather than calling Math.Sin for each point.
 */
using System;

namespace Acoustics {
static class FastFourier {
 public static void RealTransform(double[] data, int length, bool inverse) {
  double half=0.5;
  double angle=Math.PI/(length>>1);
  double factor;
  if (inverse) {
   factor = 0.5;
   angle = -angle;
  } else {
   factor = -0.5;
   ComplexTransform(data,length/2,inverse);
  }
  double halfSin = Math.Sin(0.5*angle);
  // stepCos is cos(angle)-1 written as -2sin²(angle/2), which keeps precision for small angles;
  // rotCos/rotSin start at the twiddle for i=1.
  double stepCos = -2.0*halfSin*halfSin;
  double stepSin = Math.Sin(angle);
  double rotCos = 1.0+stepCos;
  double rotSin = stepSin;
  // Each pass pairs bin i with its mirror length/2-i; for length 8 only i=1 runs, touching indices
  // 2,3 and 6,7.
  for (int i=1; i<(length>>2); i++) {
   int re1 = i+i, im1 = 1+re1;
   int re2 = length-re1, im2 = 1+re2;
   double sumRe = half*(data[re1]+data[re2]);
   double sumIm = half*(data[im1]-data[im2]);
   double diffRe = -factor*(data[im1]+data[im2]);
   double diffIm = factor*(data[re1]-data[re2]);
   data[re1] = sumRe+rotCos*diffRe-rotSin*diffIm;
   data[im1] = sumIm+rotCos*diffIm+rotSin*diffRe;
   data[re2] = sumRe-rotCos*diffRe+rotSin*diffIm;
   data[im2] = -sumIm+rotCos*diffIm+rotSin*diffRe;
   double previous = rotCos;
   rotCos = previous*stepCos-rotSin*stepSin+previous;
   rotSin = rotSin*stepCos+previous*stepSin+rotSin;
  }
  // Forward output packs the zero-frequency term into data[0] and the highest-frequency term into
  // data[1]; inverse unpacks them before the complex pass.
  double first = data[0];
  if (inverse) {
   data[0] = half*(first+data[1]);
   data[1] = half*(first-data[1]);
   ComplexTransform(data,length/2,inverse);
  } else {
   data[0] = first+data[1];
   data[1] = first-data[1];
  }
 }

 private static void ComplexTransform(double[] data, int count, bool inverse) {
  int sign = inverse ? -1 : 1;
  int total = count<<1;
  int target = 1;
  // Bit-reversal reorder over 1-based odd indices; for count=4 only complex values 1 and 2 swap
  // (at i=3, target=5).
  for (int i=1; i<total; i+=2) {
   if (target>i) {
    double swap = data[target-1]; data[target-1] = data[i-1]; data[i-1] = swap;
    swap = data[target]; data[target] = data[i]; data[i] = swap;
   }
   int bit = count;
   for (; bit>=2 && target>bit; target-=bit, bit>>=1) { }
   target += bit;
  }
  int span = 2;
  while (total>span) {
   int step = span<<1;
   // 6.28318530717959 is 2π; span doubles each stage until it reaches total, which relies on count
   // being a power of two.
   double angle = sign*6.28318530717959/span;
   double halfSin = Math.Sin(0.5*angle);
   double stepCos = -2.0*halfSin*halfSin;
   double stepSin = Math.Sin(angle);
   double rotCos = 1.0;
   double rotSin = 0.0;
   for (int m=1; m<span; m+=2) {
    for (int i=m; i<=total; i+=step) {
     int j = i+span;
     double tempRe = rotCos*data[j-1]-rotSin*data[j];
     double tempIm = rotCos*data[j]+rotSin*data[j-1];
     data[j-1] = data[i-1]-tempRe;
     data[j] = data[i]-tempIm;
     data[i-1] += tempRe;
     data[i] += tempIm;
    }
    double previous = rotCos;
    rotCos = previous*stepCos-rotSin*stepSin+previous;
    rotSin = rotSin*stepCos+previous*stepSin+rotSin;
   }
   span = step;
  }
 }
}}
