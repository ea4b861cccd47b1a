namespace Org.BouncyCastle.Crypto.Prng
{
	/// <summary>
	/// Base interface for a cryptographically secure pseudo random number generator
	/// </summary>
	public interface IRandomGenerator
	{
		/**
		 * Add more seed material to the generator.
		 *
		 * @param seed a byte array to be mixed into the generator's state.
		 */
		void AddSeedMaterial(byte[] seed);

		/**
		 * Add more seed material to the generator.
		 *
		 * @param seed a long value to be mixed into the generator's state.
		 */
		void AddSeedMaterial(long seed);

		/**
		 * Fill byte array with random values.
		 *
		 * @param bytes array to be filled.
		 */
		void NextBytes(byte[] bytes);

		/**
		 * Fill byte array with random values.
		 *
		 * @param bytes array to receive bytes
		 * @param start index to start filling at
		 * @param len length of segment to fill
		 */
		void NextBytes(byte[] bytes, int start, int len);
	}
}
