/*
 * Caches one absorption value per band of a spectrum grid, taken from an atmosphere model at each
 * band's frequency. Every condition setter passes the value to the model and marks the cache
 * stale, and the next read recomputes all bands.
 */
namespace Acoustics {
	public class AttenuationCache: IAtmosphere {
		private IAtmosphereModel model;
		private SpectrumGrid grid;
		private double[] values;
		private bool dirty;
		private AttenuationCache() { }
		public AttenuationCache(IAtmosphereModel model, SpectrumGrid grid) {
			this.model=model;
			this.grid=grid;
			values=new double[this.grid.BandCount];
			dirty=true; }
		private void Recompute() {
			for (var i=0; i<values.Length; i++) values[i]=model.AbsorptionAt(grid.BandFrequency(i));
			dirty=false; }
		public double Temperature {
			get => model.Temperature;
			set { model.Temperature=value; dirty=true; } }
		public double Humidity {
			get => model.Humidity;
			set { model.Humidity=value; dirty=true; } }
		public double Pressure {
			get => model.Pressure;
			set { model.Pressure=value; dirty=true; } }
		public double GetValueAt(int index) {
			while (dirty) Recompute();
			return values[index]; } } }
