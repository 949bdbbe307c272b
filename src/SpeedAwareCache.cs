/*
 * Adds to the attenuation cache a speed of sound derived from temperature, recomputed only when
 * the temperature changes, and a four-double record of the conditions.
 */
namespace Acoustics {
	public class SpeedAwareCache: AttenuationCache, IDeserializer, ISerializer, IAtmosphere,
		ISpeedSource {
		private double speedOfSound;
		private double referenceTemperature;
		/// <summary>
		/// Linear in Celsius: 0 gives 331.4, 20 gives 331.4*(1+20/546.3), about 343.5.
		/// </summary>
		public static double ComputeSpeedOfSound(double temperature) => 331.4*(1+temperature/546.3);
		public SpeedAwareCache(IAtmosphereModel model, SpectrumGrid grid): base(model, grid) {
			referenceTemperature=model.Temperature;
			speedOfSound=ComputeSpeedOfSound(referenceTemperature); }
		public double SpeedOfSound {
			get {
				// When the temperature differs from the one the speed was last computed for, the
				// speed is recomputed and that temperature remembered.
				if (referenceTemperature!=Temperature) speedOfSound=ComputeSpeedOfSound(referenceTemperature=Temperature);
				return speedOfSound; } }
		/// <summary>
		/// Reads in the order Serialize writes. The fourth double, the stored speed, is discarded;
		/// the getter derives it again from temperature. Always returns 0.
		/// </summary>
		public int Deserialize(IDataReader reader) {
			Temperature=reader.ReadDouble();
			Pressure=reader.ReadDouble();
			Humidity=reader.ReadDouble();
			reader.ReadDouble();
			return 0; }
		public void Serialize(IDataWriter writer) {
			writer.WriteDouble(Temperature);
			writer.WriteDouble(Pressure);
			writer.WriteDouble(Humidity);
			writer.WriteDouble(SpeedOfSound); } } }
