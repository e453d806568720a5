/*
 * Compresses and decompresses bytes in the LZF format. The output is a series of literal runs and
 * back-references. Compress and Decompress call the low-level functions with an output buffer
 * twice the input size. When a call returns 0 they double the buffer and retry, then trim the
 * result to the bytes actually written. A single static hash table, Ref, serves every compression
 * call and is cleared at the start of each one.
 */
using System;

public static class LzfCodec {
	
	 /// <summary>
	 /// With HLOG 14, the hash table has 16384 slots.
	 /// </summary>
	 private static readonly uint HLOG = 14;
	        private static readonly uint HSIZE = (1 << 14);

	        /// <summary>
	        /// Up to 32 literals per run, the most a 5-bit count can hold.
	        /// </summary>
	        private static readonly uint MAX_LIT = (1 << 5);
	        /// <summary>
	        /// A back-reference can reach 8192 bytes back: 5 bits in the control byte plus an 8-bit
	        /// low byte.
	        /// </summary>
	        private static readonly uint MAX_OFF = (1 << 13);
	        /// <summary>
	        /// A match can be up to 264 bytes: the stored length is at most 7 plus an extension
	        /// byte of 255, plus 2.
	        /// </summary>
	        private static readonly uint MAX_REF = ((1 << 8) + (1 << 3));
	        /// <summary>
	        /// Maps the hash of 3 input bytes to the last input position where they were seen.
	        /// </summary>
	        private static readonly long[] Ref = new long[HSIZE];
	
	    public static byte[] Compress(byte[] toCompress)
	    {
	        // Starts at twice the input size, because LZF output can grow slightly on input that
	        // does not compress.
	        int bufferLength = toCompress.Length * 2;//estimated upper bound for compressed values
	        byte[] compressed = new byte[bufferLength];
	
	        int newLength = lzf_compress(toCompress, ref compressed);
	
	        //probably not big enough, increase buffer
	        while (newLength == 0)
	        {
	            bufferLength *= 2;
	            compressed = new byte[bufferLength];
	            newLength = lzf_compress(toCompress, ref compressed);
	        }
	
	        //shorten to actually used length
	        byte[] result = new byte[newLength];
	        Buffer.BlockCopy(compressed, 0, result, 0, newLength);
	
	        return result;
	    }
	
	    public static byte[] Decompress(byte[] toDecompress)
	    {
	        // Decompressed data can be much larger than this guess: 1000 input bytes try 2000,
	        // then 4000, and so on until the data fits.
	        int bufferLength = toDecompress.Length * 2;//estimate upper bound for decompressed value
	        byte[] decompressed = new byte[bufferLength];
	
	        int newLength = lzf_decompress(toDecompress, ref decompressed);
	
	        //probably not big enough, increase buffer
	        while (newLength == 0)
	        {
	            bufferLength *= 2;
	            decompressed = new byte[bufferLength];
	            newLength = lzf_decompress(toDecompress, ref decompressed);
	        }
	
	        //shorten to actually used length
	        byte[] result = new byte[newLength];
	        Buffer.BlockCopy(decompressed, 0, result, 0, newLength);
	
	        return result;
	    }
	
	    //Compress in[] to a (possibly estimated size) array out
	    //Returns the length of the newly written out or 0 if out was not big enough
	    public static int lzf_compress(byte[] inp, ref byte[] outp)
	    {
	        uint off;
	        int lit;
	        uint len;
	        uint hval;
	        long R;
	
	        int in_end = inp.Length;
	        uint outPos; //index in out
	        int out_end = outp.Length;
	
	        // Clears positions left over from the previous call, because Ref is static.
	        Array.Clear(Ref, 0, (int)HSIZE);
	
	
	        off = 0;
	        outPos = 0;
	        // Seeds the hash with the first two bytes; each step shifts in the third, so hval
	        // holds the 3 bytes at off.
	        hval = (uint)(inp[off] << 8 | inp[off + 1]);
	
	        lit = 0;
	        while (true)
	        {
	            if (off < in_end - 2)
	            {
	                hval = (hval << 8) | inp[off + 2];
	
	                // The mask keeps the index within 0 to HSIZE-1.
	                long Rindex = ((((hval ^ (hval << 5)) >> (int)(24 - HLOG - ((hval) * 5))) & (HSIZE - 1)));
	
	                R = Ref[Rindex];
	                // Records the current position and keeps the earlier candidate in R.
	                Ref[Rindex] = off;
	
	                long off_r;
	                // off_r is the match distance minus one, so a match at the previous byte is
	                // stored as 0.
	                if ((off_r = off - R - 1) < MAX_OFF)
	                {
	                    // Slot value 0 also marks an empty slot, so a match that starts at
	                    // position 0 is never used.
	                    if (off + 4 < in_end && R > 0 && inp[R] == inp[off] && inp[R + 1] == inp[off + 1] && inp[R + 2] == inp[off + 2])
	                    {
	                        //encountered matching sequence
	                        //determine length
	
	                        len = 2;
	                        // Caps the match length by both the remaining input and MAX_REF.
	                        uint maxlen = (uint)in_end - off - (uint)len;
	                        maxlen = maxlen > MAX_REF ? MAX_REF : maxlen;
	
	                        // Reserves room for the pending literals, their control byte and up to
	                        // 3 reference bytes; returning 0 tells the caller to enlarge the
	                        // buffer.
	                        if (outPos + lit + 1 + 3 >= out_end)
	                        {
	                            return 0;
	                        }
	
	                        do
	                        {
	                            len++;
	                        } while (len < maxlen && inp[R + len] == inp[off + len]);
	
	                        // Writes pending literals before the reference; negating lit makes
	                        // inp[off+lit] walk up to off-1.
	                        if (lit != 0)
	                        {
	                            outp[outPos++] = (byte)(lit - 1);
	                            lit = -lit;
	                            do { 
	                                outp[outPos++] = inp[off + lit];  
	                            } while (++lit != 0);
	                        }
	
	
	                        // The length is stored minus 2, so the shortest match of 3 is stored
	                        // as 1.
	                        len -= 2;
	                        off++;
	
	                        // Example: match length 5 at off_r 300 is stored as length 3, giving
	                        // control byte 1+96=97 and then 44; length 20 gives 1+224=225, an
	                        // extension byte of 11, then 44.
	                        if (len < 7)
	                        {
	                            outp[outPos++] = (byte)((off_r >> 8) + (len << 5));
	                        }
	                        else
	                        {
	                            outp[outPos++] = (byte)((off_r >> 8) + (7 << 5));
	                            outp[outPos++] = (byte)(len - 7);
	                        }
	
	                        outp[outPos++] = (byte)off_r;
	                        off += len - 1;
	
	                        // Re-hashes the last two positions inside the match so later matches
	                        // can refer to them; off ends one byte past the match.
	                        hval = (uint)inp[off] << 8 | inp[off + 1];
	                        hval = (hval << 8) | inp[off + 2];
	                        Ref[(((hval ^ (hval << 5)) >> (int)(24 - HLOG - ((hval) * 5))) & (HSIZE - 1))] = off;
	                        off++;
	
	                        hval = (hval << 8) | inp[off + 2];
	                        Ref[(((hval ^ (hval << 5)) >> (int)(24 - HLOG - ((hval) * 5))) & (HSIZE - 1))] = off;
	                        off++;
	
	                        continue;
	                    }
	                }
	            }
	            else if (off == in_end)
	                break;
	
	            // With no usable match, this byte becomes a literal.
	            lit++;
	            off++;
	
	            if (lit == MAX_LIT)
	            {
	                // A full run of 32 literals is written with control byte 31.
	                if (outPos + 1 + MAX_LIT >= out_end)
	                {
	                    return 0;
	                }
	
	                outp[outPos++] = (byte)(MAX_LIT - 1);
	                lit = -lit;
	                do
	                {
	                    outp[outPos++] = inp[off + lit];
	                } while (++lit != 0);
	            }
	        }
	
	        // Writes any literals still pending at the end of the input.
	        if (lit != 0)
	        {
	            if (outPos + lit + 1 >= out_end)
	            {
	                return 0;
	            }
	
	            outp[outPos++] = (byte)(lit - 1);
	            lit = -lit;
	            do
	            {
	                outp[outPos++] = inp[off + lit];
	            } while (++lit != 0);
	        }
	
	        return (int)(outPos);
	    }
	
	    //Decompress
	    public static int lzf_decompress(byte[] inp, ref byte[] outp)
	    {
	        uint ctrl;
	        int reference;
	        uint len;
	
	        int in_end = inp.Length;
	        int out_end = outp.Length;
	        uint outPos;
	        uint inPos;
	
	        inPos = 0;
	        outPos = 0;
	
	        do
	        {
	            ctrl = inp[inPos++];
	            // A control byte below 32 means ctrl+1 literal bytes follow.
	            if (ctrl < (1 << 5))
	            {
	                //literal run
	                ctrl++;
	                if (outPos + ctrl > out_end)
	                {
	                    return 0;
	                }
	
	                do
	                {
	                    outp[outPos++] = inp[inPos++];
	                } while (--ctrl != 0);
	            }
	            else
	            {
	                //back reference
	
	                len = ctrl >> 5;
	                // Mirrors the compressor's encoding: control 97 followed by 44 gives a length
	                // of 3 and a reference 301 bytes back.
	                reference = (int)outPos - (((int)ctrl & 0x1f) << 8) - 1;
	
	                // A length field of 7 means an extension byte follows.
	                if (len == 7)
	                {
	                    len += inp[inPos++];
	                }
	
	                reference -= inp[inPos++];
	
	                //verify pointer
	                if (outPos + len + 2 > out_end)
	                {
	                    return 0;
	                }
	
	                // A reference that points before the start of the output returns 0.
	                if (reference < 0)
	                {
	                    return 0;
	                }
	
	                // Copies 2 bytes and then len more, undoing the minus 2. Copying forward one
	                // byte at a time lets a reference overlap its own output, so distance 1
	                // repeats the last byte.
	                outp[outPos++] = outp[reference++];
	                outp[outPos++] = outp[reference++];
	
	                do
	                {
	                    outp[outPos++] = outp[reference++];
	                } while (--len != 0);
	
	            }
	        } while (inPos < in_end);
	
	        return (int)outPos;
	    }

}
