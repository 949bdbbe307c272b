/*
 * Computes the 32-bit FNV-1a hash over a string's UTF-16 chars; null gives 0.
 */
namespace Acoustics {
	internal sealed class Fnv1aHasher {
		internal static uint ComputeHash(string text) {
			uint hash=0;
			if (text!=null) {
				hash=2166136261;
				for (var i=0; i<text.Length; i++) hash=(hash^(uint)text[i])*16777619u;
			}
			return hash;
		}
	}
}
