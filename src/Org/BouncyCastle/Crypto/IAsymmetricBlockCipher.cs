using System;

namespace Org.BouncyCastle.Crypto
{
	/**
	 * base interface for a public/private key block cipher.
	 */
	public interface IAsymmetricBlockCipher
	{
		/**
		 * The name of the algorithm this cipher implements.
		 */
		String AlgorithmName { get; }

		/**
		 * initialise the cipher.
		 *
		 * @param forEncryption if true we are encrypting, else decrypting.
		 * @param parameters the key and other data required by the cipher.
		 * @exception ArgumentException if the parameters argument is
		 * inappropriate.
		 */
		void Init(bool forEncryption, ICipherParameters parameters);

		/**
		 * returns the largest size an input block can be.
		 *
		 * @return maximum size for an input block.
		 */
		int GetInputBlockSize();

		/**
		 * returns the maximum size of the block produced by this cipher.
		 *
		 * @return maximum size of the output block produced by the cipher.
		 */
		int GetOutputBlockSize();

		/**
		 * process the block of len bytes stored in inBuf, starting at position inOff.
		 *
		 * @param inBuf the input byte array.
		 * @param inOff the offset into the input buffer where the data starts.
		 * @param inLen the length of the data to be processed.
		 * @return the result of the encryption/decryption process on the inBuf bytes.
		 * @exception DataLengthException the input block is too large.
		 */
		byte[] ProcessBlock(byte[] inBuf, int inOff, int inLen);
	}
}
