/*
 * Computes air absorption at a frequency from temperature in degrees Celsius, relative humidity
 * and pressure in pascals. Instances hold those three conditions and pass them to the static
 * formula with scale 1.
 */
using System;

namespace Acoustics {
	public class AirAbsorptionModel: IAtmosphereModel {
		private double temperature;
		private double humidity;
		private double pressure;
		public static double ComputeAbsorption(double scale, double temperature, double pressure,
			double humidity, double frequency) {
			double p0=101325, t0=293.15;
			// Converts Celsius to kelvin; every temperature ratio below uses this kelvin value.
			temperature+=273.15;
			double sr=Math.Pow(10, -6.8346*Math.Pow(273.16/temperature, 1.261)+
				4.6151);
			// Turns relative humidity into h, scaled by saturation pressure and divided by
			// pressure relative to p0.
			double h=humidity*sr/(pressure/p0);
			double fo=pressure/p0*(24+4.04e4*h*(0.02+h)/(0.391+h));
			double fn=pressure/p0*Math.Pow(temperature/t0, -1/2d)*(9+280*h*Math.Exp(-4.17*
				(Math.Pow(temperature/t0, -0.33333333)-1)));
			double ab=1.84e-11*Math.Pow(pressure/p0, -1)*Math.Pow(temperature/t0, 1/2d);
			double to=0.01275*Math.Exp(-2239.1/temperature)*Math.Pow(fo+frequency*frequency/fo,
				-1);
			double tn=0.1068*Math.Exp(-3352/temperature)*Math.Pow(fn+frequency*frequency/fn,
				-1);
			// 8.686 turns nepers into decibels.
			double al=8.686*frequency*frequency*(ab+Math.Pow(temperature/t0, -5/2d)*(to+tn));
			return scale*al; }
		public AirAbsorptionModel() {
			temperature=20; humidity=60; pressure=101300; }
		public double Temperature {
			get => temperature;
			set => temperature=value; }
		public double Humidity {
			get => humidity;
			set => humidity=value; }
		public double Pressure {
			get => pressure;
			set => pressure=value; }
		public double AbsorptionAt(double frequency) => ComputeAbsorption(1, temperature, pressure, humidity, frequency); } }
