/*
 * Declares the atmosphere contracts: a model giving absorption per frequency, an indexed view of
 * conditions, and one adding speed of sound.
 */
namespace Acoustics {
	public interface IAtmosphere {
		double Temperature { get; set; }
		double Humidity { get; set; }
		double Pressure { get; set; }
		double GetValueAt(int index);
	}
	public interface IAtmosphereModel {
		double Temperature { get; set; }
		double Humidity { get; set; }
		double Pressure { get; set; }
		double AbsorptionAt(double frequency);
	}
	public interface ISpeedSource: IAtmosphere {
		double SpeedOfSound { get; }
	}
}
