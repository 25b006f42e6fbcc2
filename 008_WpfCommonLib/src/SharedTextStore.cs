/*
 * Keeps one text value in a named memory-mapped region that several processes share, with a named
 * mutex built from the same name guarding every access. The slot takes one value at a time. TrySet
 * writes only when the slot is empty, Read returns the value without removing it, and TryClear
 * empties the slot so the next TrySet can succeed. With a key string, each write draws a fresh IV
 * and salt, derives keys through PBKDF2, encrypts with AES-CBC and tags IV plus ciphertext with
 * HMAC-SHA256. Read derives the keys again and checks the tag before it decrypts.
 */
using System;
using System.IO.MemoryMappedFiles;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace WpfCommonLib
{
    /// <summary>
    /// Windows MMF 기반의 1칸짜리 버킷: 상태(empty/set) + 데이터(암호화 옵션).
    /// - useCrypto=true  : AES-256-CBC + HMAC-SHA256 (고정 키 기반 PBKDF2 키 유도)
    /// - useCrypto=false : 평문 바이트 그대로 저장
    /// 레이아웃:
    /// [0..3]   state(int32)      : 0=EMPTY, 1=SET
    /// [4..7]   length(int32)     : (SET일 때) 이후 바이트 수(= Cipher 바이트 수 또는 Plain 바이트 수)
    /// [8..11]  reserved(uint32)
    /// [12..27] IV(16)            : crypto 모드에서만 사용
    /// [28..59] HMAC(32)          : crypto 모드에서만 사용
    /// [60..75] salt(16)          : crypto 모드에서만 사용
    /// [76..]   payload           : Cipher(crypto) 또는 Plain(no-crypto) 바이트
    /// </summary>
    public sealed class SharedTextStore : IDisposable
    {
        /// <summary>
        /// Values of the int32 at offset 0. Ready has the same value 1 as Set, so a test against
        /// either one matches the same stored word.
        /// </summary>
        public enum SharedState
        {
            Empty = 0,
            Set = 1,
            Ready = Set
        }

        // AES/HMAC 사이즈
        private const int IV_SIZE = 16;
        private const int TAG_SIZE = 32;   // HMAC-SHA256
        private const int SALT_SIZE = 16;  // PBKDF2 salt

        // Header size
        private const int HeaderFixed = 4 + 4 + 4;       // state + length + reserved = 12
        /// <summary>
        /// PBKDF2 is asked for this many bytes, which DeriveKeys splits into two 32-byte halves.
        /// </summary>
        private const int MetaSize = 64;                 // encKey + macKey
        /// <summary>
        /// Offset where the payload starts. With the default capacity of 65536, the payload can
        /// take 65536 - 76 = 65460 bytes.
        /// </summary>
        private const int HeaderSize = HeaderFixed + IV_SIZE + TAG_SIZE + SALT_SIZE; // = 76

        private readonly MemoryMappedFile _mmf;        // 이름 있는 MMF(로컬/글로벌)
        private readonly Mutex _mutex;                 // 이름 있는 뮤텍스(글로벌은 Global\)
        private readonly int _capacity;                // 객체 전체 크기(헤더 포함)
        private readonly bool _useCrypto;              // 암호화(Crypto) 사용 여부
        /// <summary>
        /// Stays null when encryption is off. Only DeriveKeys reads it, and DeriveKeys runs only in
        /// crypto mode.
        /// </summary>
        private readonly byte[] _fixedKeyBytes;        // 고정 키 (UTF-8 바이트)

        /// <param name="name">공유 이름(예: "ClipboardBeaconTextA")</param>
        /// <param name="fixedKeyOrNull">고정키 문자열. null 또는 빈 문자열이면 암호화 사용 안 함.</param>
        /// <param name="capacityBytes">버퍼 총 용량(헤더 포함). 기본 65536</param>
        /// <param name="global">true면 \\Global\\ 네임스페이스(보통 관리자 권한 필요)</param>
        public SharedTextStore(string name, string fixedKeyOrNull, int capacityBytes = 64 * 1024, bool global = false)
        {
            // A capacity exactly equal to HeaderSize leaves no room for a payload, so every
            // encrypted write, which is at least 16 bytes, would throw.
            if (capacityBytes < HeaderSize)
                throw new ArgumentOutOfRangeException(nameof(capacityBytes));

            _capacity = capacityBytes;

            // Every process opening the same name needs the same key and the same mode, because
            // the layout has no flag recording which mode wrote the data.
            _useCrypto = !string.IsNullOrEmpty(fixedKeyOrNull);
            if (_useCrypto)
            {
                _fixedKeyBytes = Encoding.UTF8.GetBytes(fixedKeyOrNull);
            }

            // The Global\ prefix makes the region and the mutex visible across sessions, not only
            // within the current one.
            string prefix = global ? @"Global\" : @"";
            string mmfName = prefix + "MMF_" + name;
            string mutexName = prefix + "MMF_" + name + "_MUTEX";

            // A newly created region is zero-filled, so its state word reads as 0 (Empty) until
            // the first TrySet.
            _mmf = MemoryMappedFile.CreateOrOpen(mmfName, _capacity);

            // 초기 소유권 없이 생성(false)
            _mutex = new Mutex(false, mutexName, out bool createdNew);
        }

        public (SharedState state, string text) Read()
        {
            Acquire();
            try
            {
                using (var acc = _mmf.CreateViewAccessor(0, _capacity, MemoryMappedFileAccess.Read))
                {
                    int state = acc.ReadInt32(0);
                    int length = acc.ReadInt32(4);

                    // Rejects out-of-range lengths. For example, with capacity 65536 a stored
                    // length of 65461 gives 76 + 65461 = 65537, which is over the capacity, so
                    // Read returns Empty.
                    if (state != (int)SharedState.Set || length <= 0 || HeaderSize + length > _capacity)
                        return (SharedState.Empty, string.Empty);

                    if (_useCrypto)
                    {
                        var iv = new byte[IV_SIZE];
                        var tag = new byte[TAG_SIZE];
                        var salt = new byte[SALT_SIZE];
                        acc.ReadArray(12, iv, 0, IV_SIZE);
                        acc.ReadArray(28, tag, 0, TAG_SIZE);
                        acc.ReadArray(60, salt, 0, SALT_SIZE);

                        var cipher = new byte[length];
                        acc.ReadArray(HeaderSize, cipher, 0, length);

                        // The salt changes with each write, so the 100000-iteration derivation
                        // runs again on every encrypted Read.
                        DeriveKeys(salt, out byte[] encKey, out byte[] macKey);

                        // The tag is checked before decryption, so data with a wrong key or
                        // altered bytes returns Empty and never reaches the padding check.
                        bool okMac = VerifyHmac(macKey, iv, cipher, tag);
                        if (!okMac) return (SharedState.Empty, string.Empty);

                        var plain = Decrypt(encKey, iv, cipher);
                        return (SharedState.Set, Encoding.UTF8.GetString(plain));
                    }
                    else
                    {
                        var plain = new byte[length];
                        acc.ReadArray(HeaderSize, plain, 0, length);
                        return (SharedState.Set, Encoding.UTF8.GetString(plain));
                    }
                }
            }
            finally { Release(); }
        }

        public bool TrySet(string text)
        {
            // A null text is stored as an empty string. Encoding happens before the lock is taken.
            var utf8 = Encoding.UTF8.GetBytes(text ?? "");

            Acquire();
            try
            {
                using (var acc = _mmf.CreateViewAccessor(0, _capacity, MemoryMappedFileAccess.ReadWrite))
                {
                    int state = acc.ReadInt32(0);
                    // The slot is never overwritten. A reader has to call TryClear before the next
                    // writer can succeed.
                    if (state == (int)SharedState.Set)
                        return false; // 꽉 참: 덮어쓰기 금지

                    if (_useCrypto)
                    {
                        var iv = new byte[IV_SIZE];
                        var salt = new byte[SALT_SIZE];
                        // A fresh IV and salt on each write make the same text produce different
                        // stored bytes each time.
                        FillRandom(iv);
                        FillRandom(salt);

                        DeriveKeys(salt, out byte[] encKey, out byte[] macKey);

                        var cipher = Encrypt(encKey, iv, utf8);
                        // PKCS7 padding rounds up to the next multiple of 16, so 10 text bytes
                        // become 16 cipher bytes and 16 text bytes become 32. That is why the
                        // capacity is checked on the cipher length.
                        if (HeaderSize + cipher.Length > _capacity)
                            throw new InvalidOperationException("Capacity too small.");

                        var tag = ComputeHmac(macKey, iv, cipher);

                        // All header fields and the payload are written while the mutex is held,
                        // so a Read never sees a write that is only partly done.
                        acc.Write(0, (int)SharedState.Set);
                        acc.Write(4, cipher.Length);
                        acc.Write(8, 0); // reserved
                        acc.WriteArray(12, iv, 0, IV_SIZE);
                        acc.WriteArray(28, tag, 0, TAG_SIZE);
                        acc.WriteArray(60, salt, 0, SALT_SIZE);
                        acc.WriteArray(HeaderSize, cipher, 0, cipher.Length);
                    }
                    else
                    {
                        // An empty text in this mode stores Set with length 0. Read reports that
                        // as Empty, while TrySet keeps returning false until TryClear runs.
                        if (HeaderSize + utf8.Length > _capacity)
                            throw new InvalidOperationException("Capacity too small.");

                        acc.Write(0, (int)SharedState.Set);
                        acc.Write(4, utf8.Length);
                        acc.Write(8, 0); // reserved

                        acc.WriteArray(HeaderSize, utf8, 0, utf8.Length);
                    }
                    return true;
                }
            }
            finally { Release(); }
        }

        public bool TryClear()
        {
            Acquire();
            try
            {
                using (var acc = _mmf.CreateViewAccessor(0, _capacity, MemoryMappedFileAccess.ReadWrite))
                {
                    int state = acc.ReadInt32(0);
                    // Only the header fields are reset. The old payload bytes stay in the region
                    // until the next write overwrites them.
                    if (state == (int)SharedState.Empty) return false;

                    acc.Write(0, (int)SharedState.Empty);
                    acc.Write(4, 0);
                    acc.Write(8, 0);
                    return true;
                }
            }
            finally { Release(); }
        }

        private static void FillRandom(byte[] buf)
        {
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(buf);
        }

        /// <summary>
        /// Turns the key bytes and the stored salt into separate encryption and MAC keys. Writer
        /// and reader reach the same pair only when both the key and the salt match.
        /// </summary>
        private void DeriveKeys(byte[] salt, out byte[] encKey, out byte[] macKey)
        {
            // 고정키(문자열) → PBKDF2 → [encKey(32) + macKey(32)]
            using (var pbkdf2 = new Rfc2898DeriveBytes(_fixedKeyBytes, salt, 100_000, HashAlgorithmName.SHA256))
            {
                var derived = pbkdf2.GetBytes(MetaSize);
                // Both keys are 32 bytes long, sized with TAG_SIZE: an AES-256 key and an
                // HMAC-SHA256 key.
                encKey = new byte[TAG_SIZE];
                macKey = new byte[TAG_SIZE];
                Buffer.BlockCopy(derived, 0, encKey, 0, TAG_SIZE);
                Buffer.BlockCopy(derived, TAG_SIZE, macKey, 0, TAG_SIZE);
            }
        }

        private static byte[] Encrypt(byte[] key, byte[] iv, byte[] plain)
        {
            // These settings must match Decrypt's exactly, or stored data cannot be read back.
            using (var aes = new AesManaged
            {
                KeySize = 256,
                BlockSize = 128,
                Mode = CipherMode.CBC,
                Padding = PaddingMode.PKCS7,
                Key = key,
                IV = iv
            })
            using (var enc = aes.CreateEncryptor())
            {
                return enc.TransformFinalBlock(plain, 0, plain.Length);
            }
        }

        private static byte[] Decrypt(byte[] key, byte[] iv, byte[] cipher)
        {
            using (var aes = new AesManaged
            {
                KeySize = 256,
                BlockSize = 128,
                Mode = CipherMode.CBC,
                Padding = PaddingMode.PKCS7,
                Key = key,
                IV = iv
            })
            using (var dec = aes.CreateDecryptor())
            {
                // PKCS7 padding is removed here, giving back the original UTF-8 byte count.
                return dec.TransformFinalBlock(cipher, 0, cipher.Length);
            }
        }

        private static byte[] ComputeHmac(byte[] macKey, byte[] iv, byte[] cipher)
        {
            using (var hmac = new HMACSHA256(macKey))
            {
                // IV || Cipher 순서로 서명 (encrypt-then-mac)
                var buf = new byte[iv.Length + cipher.Length];
                // The IV goes first and the cipher after it. Writing and checking both use this
                // method, so the byte order always matches on both sides.
                Buffer.BlockCopy(iv, 0, buf, 0, iv.Length);
                Buffer.BlockCopy(cipher, 0, buf, iv.Length, cipher.Length);
                return hmac.ComputeHash(buf);
            }
        }

        private static bool VerifyHmac(byte[] macKey, byte[] iv, byte[] cipher, byte[] tag)
        {
            var calc = ComputeHmac(macKey, iv, cipher);
            if (calc.Length != tag.Length) return false;

            // 상수 시간 비교
            int diff = 0;
            // The OR collects the differences over every byte, and the loop always runs the full
            // 32 bytes whichever byte differs first.
            for (int i = 0; i < calc.Length; i++) diff |= calc[i] ^ tag[i];
            return diff == 0;
        }

        private void Acquire()
        {
            try
            {
                // Waits with no timeout. If a holder exits while owning the mutex, the wait ends
                // with AbandonedMutexException, and the mutex is held after it.
                _mutex.WaitOne();
            }
            catch (AbandonedMutexException)
            {
                // 이전 소유자가 사라짐: 이어서 소유권을 얻은 셈
            }
        }

        private void Release()
        {
            // Any exception from releasing is swallowed, so it never replaces the result or the
            // exception of the try block in the caller.
            try { _mutex.ReleaseMutex(); } catch { /* ignore */ }
        }

        /// <summary>
        /// Closes only this instance's handles. A named region stays in place while another process
        /// still has it open.
        /// </summary>
        public void Dispose()
        {
            _mutex?.Dispose();
            _mmf?.Dispose();
        }
    }
}
