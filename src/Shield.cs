/*
 * Turns strings and serializable objects into text and back using three reversible schemes:
 * symmetric encryption with a fixed IV and a key derived from _key, a lock step that hides the
 * value among random filler before encrypting, and a digits-only character encoding.
 * ObjectToString binary-serializes an object to Base64 and may lock it behind a marker character.
 * StringToObject strips the marker, unlocks and deserializes. Lock and UnLock are the only callers
 * of Encrypt and Decrypt, which set key and IV on every call. CriptLess and DecriptLess form a
 * separate pair that never touches the cipher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;

/// <summary>
/// Selects which SymmetricAlgorithm implementation a Shield wraps; any other value makes the
/// constructor throw.
/// </summary>
public enum CryptProvider
{
    Rijndael,
    Rc2,
    Des,
    TripleDes
}

namespace Velvora.Hurdle.NetStandard
{
    public class Shield
    {
        #region Private Properties
        /// <summary>
        /// Kept so SetIv can pick an IV length that matches the chosen algorithm's block size.
        /// </summary>
        private readonly CryptProvider _cryptProvider;
        private readonly SymmetricAlgorithm _algorithm;
        /// <summary>
        /// GetKey truncates or pads this field in place, so later calls start from the adjusted
        /// key.
        /// </summary>
        private string _key = "YOUR_ENCRYPTION_KEY_PLACEHOLDER";
        /// <summary>
        /// Filler prefixes for CriptLess; each is three characters long, which DecriptLess relies
        /// on when it skips them.
        /// </summary>
        private readonly List<string> _randomChars = new List<string>
        {
            "586", "853",
            "179", "325",
            "798", "158",
            "536", "789",
            "115", "338",
            "852", "367",
            "186", "987",
            "557", "446",
            "297", "693",
            "921", "123",
            "574", "937",
            "874", "556",
            "444", "779",
            "847", "357"
        };
        #endregion

        #region Constructor

        public Shield(CryptProvider cryptProvider)
        {
            switch (cryptProvider)
            {
                case CryptProvider.Rijndael:
                    _algorithm = new RijndaelManaged();
                    _cryptProvider = CryptProvider.Rijndael;
                    break;
                case CryptProvider.Rc2:
                    _algorithm = new RC2CryptoServiceProvider();
                    _cryptProvider = CryptProvider.Rc2;
                    break;
                case CryptProvider.Des:
                    _algorithm = new DESCryptoServiceProvider();
                    _cryptProvider = CryptProvider.Des;
                    break;
                case CryptProvider.TripleDes:
                    _algorithm = new TripleDESCryptoServiceProvider();
                    _cryptProvider = CryptProvider.TripleDes;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(cryptProvider), cryptProvider, null);
            }

            // CBC chains every block to the one before it, so Encrypt and Decrypt must use the
            // same IV, which SetIv supplies.
            _algorithm.Mode = CipherMode.CBC;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Rijndael gets 16 bytes to match its 128-bit block; RC2, DES and TripleDES have 64-bit
        /// blocks and get 8 bytes.
        /// </summary>
        private void SetIv()
        {
            if (_cryptProvider == CryptProvider.Rijndael)
                _algorithm.IV = new byte[] { 15, 111, 19, 46, 53, 194, 205, 249, 5, 70, 156, 234, 168, 75, 115, 204 };
            else
                _algorithm.IV = new byte[] { 15, 111, 19, 46, 53, 194, 205, 249 };
        }

        private string Encrypt(string textoDescriptografado)
        {
            var textoDescriptografadoBytearray = Encoding.UTF8.GetBytes(textoDescriptografado);
            _algorithm.Key = GetKey();
            SetIv();
            
            var transformacao = _algorithm.CreateEncryptor();
            var memStream = new MemoryStream();
            var cryptoStream = new CryptoStream(memStream, transformacao, CryptoStreamMode.Write);

            cryptoStream.Write(textoDescriptografadoBytearray, 0, textoDescriptografadoBytearray.Length);
            // Writes the padded final block; without it the last partial block never reaches
            // memStream and Decrypt fails.
            cryptoStream.FlushFinalBlock();

            var textoCriptografado = memStream.ToArray();
            return Convert.ToBase64String(textoCriptografado, 0, textoCriptografado.GetLength(0));
        }

        private string Decrypt(string textoCriptografado)
        {
            // Decoding sits outside the try, so malformed Base64 surfaces as a FormatException
            // rather than the wrapped CryptographicException.
            var texto = Convert.FromBase64String(textoCriptografado);
            _algorithm.Key = GetKey();
            SetIv();

            var transformacao = _algorithm.CreateDecryptor();

            try
            {
                var memoryStream = new MemoryStream(texto, 0, texto.Length);
                var cryptoStream = new CryptoStream(memoryStream, transformacao, CryptoStreamMode.Read);
                var streamReader = new StreamReader(cryptoStream);

                return streamReader.ReadToEnd();
            }
            catch (Exception ex)
            {
                // A wrong key, bad padding or corrupt data raised while reading is rethrown with
                // the original as the inner exception.
                throw new CryptographicException("The passed text could not be decrypted", ex);
            }
        }
        /// <summary>
        /// Fits _key to the first legal key-size range and derives that many bytes with
        /// PasswordDeriveBytes and an empty salt.
        /// </summary>
        private byte[] GetKey()
        {
            var salt = string.Empty;

            if (_algorithm.LegalKeySizes.Length != 0)
            {
                var lgKey = _key.Length * 8;
                var minSize = _algorithm.LegalKeySizes[0].MinSize;
                var maxSize = _algorithm.LegalKeySizes[0].MaxSize;
                var skipSize = _algorithm.LegalKeySizes[0].SkipSize;

                if (lgKey > maxSize)
                {
                    _key = _key.Substring(0, maxSize / 8);
                }
                else if (lgKey < maxSize)
                {
                    // Below the minimum the key grows to the minimum; otherwise its length rounds
                    // down to a multiple of skipSize and gains one step. With 128 to 256 bits in
                    // steps of 64, a 20-character key (160 bits) gives 160 - 32 + 64 = 192, so it
                    // is padded with '*' to 24 characters.
                    var validSize = (lgKey <= minSize) ? minSize : (lgKey - lgKey % skipSize) + skipSize;

                    if (lgKey < validSize)
                    {
                        _key = _key.PadRight(validSize / 8, '*');
                    }
                }
            }

            var key = new PasswordDeriveBytes(_key, Encoding.ASCII.GetBytes(salt));

            // The byte count equals the adjusted character count, which is the key size in bits
            // divided by 8.
            return key.GetBytes(_key.Length);
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// When shouldBeEncrypted is true, the Base64 text is locked and prefixed with the marker
        /// that StringToObject checks for.
        /// </summary>
        public string ObjectToString(object obj, bool shouldBeEncrypted)
        {
            string objectStringBase64;

            try
            {
                using (var serializationStream = new MemoryStream())
                {
                    new BinaryFormatter().Serialize(serializationStream, obj);
                    objectStringBase64 = Convert.ToBase64String(serializationStream.ToArray());
                }

                if (shouldBeEncrypted)
                    objectStringBase64 = ('\u222b' + Lock(objectStringBase64));

                return objectStringBase64;
            }
            catch (Exception ex)
            {
                // A non-serializable type gets a shorter message; any other failure keeps its
                // message but is rethrown as a plain Exception.
                throw new Exception(ex.Message.ToLower().Contains("is not marked as serializable")
                    ? "The passed object must be marked as serializable"
                    : ex.Message);
            }
        }

        /// <summary>
        /// Accepts both forms ObjectToString produces: marked text is unlocked back to Base64
        /// first, and unmarked text is decoded directly.
        /// </summary>
        public object StringToObject(string base64String)
        {
            if (base64String.StartsWith('\u222b'.ToString()))
            {
                base64String = base64String.Substring(1);
                base64String = UnLock(base64String);
            }

            byte[] objectArrayBytes = Convert.FromBase64String(base64String);

            using (var memStr = new MemoryStream(objectArrayBytes, 0, objectArrayBytes.Length))
            {
                memStr.Write(objectArrayBytes, 0, objectArrayBytes.Length);
                // Write leaves the position at the end, so it is rewound before Deserialize reads
                // from the start.
                memStr.Position = 0;

                return new BinaryFormatter().Deserialize(memStr);
            }
        }

        /// <summary>
        /// Builds seven segments, each as long as the input. The fourth segment is the input
        /// itself, and the others are characters picked at random from it. For "ab", the
        /// 14-character result holds "ab" at indexes 6 and 7 before it is encrypted.
        /// </summary>
        public string Lock(string valueToLock)
        {
            var rand = new Random();
            var vlr = new StringBuilder(valueToLock.Length);

            for (var i = 1; i <= 7; i++)
                if (i == 4)
                {
                    vlr.Append(valueToLock);
                }
                else
                {
                    foreach (var unused in valueToLock)
                        vlr.Append(valueToLock[rand.Next(valueToLock.Length)]);
                }

            return Encrypt(vlr.ToString());
        }

        /// <summary>
        /// Takes the fourth of seven equal segments. A 14-character plaintext gives length 2
        /// starting at index 6, which holds when the length is a multiple of seven, as Lock
        /// produces.
        /// </summary>
        public string UnLock(string valueToUnLock)
        {
            var decrypted = Decrypt(valueToUnLock);

            var tamanhoOriginal = decrypted.Length / 7;
            var posicaoInicial = tamanhoOriginal * 3;

            return decrypted.Substring(posicaoInicial, tamanhoOriginal);
        }

        /// <summary>
        /// Each character becomes its three-digit code, and each digit of that code becomes its own
        /// character code behind a random filler. For "A", the code 065 has the digits '0', '6' and
        /// '5', which become 048, 054 and 053, so the output has 18 characters.
        /// </summary>
        public string CriptLess(string texto)
        {
            var tamanho = texto.Length;
            var hipoAscii = texto;

            texto = string.Empty;

            //Converte cada caractere em um número inteiro.
            for (var i = 0; i < tamanho; i++)
            {
                int caracter = hipoAscii[i];
                texto += $"{caracter:000}";
            }

            hipoAscii = string.Empty;

            //Coloca um ponto entre os valores.
            for (var i = 0; i < texto.Length; i++)
                hipoAscii += i < texto.Length - 1 ? texto.Substring(i, 1) + "." : texto.Substring(i, 1);

            var aleatorias = new Random();
            var valoresAscii = hipoAscii.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);

            texto = string.Empty;

            //Obtem o valor ascii de cada caractere e adiciona uma string aleatória.
            foreach (var t in valoresAscii)
            {
                // Assigning the one-character string's char to an int takes its code, so "6"
                // becomes 54.
                int caracter = Convert.ToChar(t);
                var indiceAleatorio = aleatorias.Next(_randomChars.Count);

                texto += $"{_randomChars[indiceAleatorio]}{caracter:000}";
            }

            return texto;
        }

        /// <summary>
        /// Reads the code half of every six-character filler-plus-code group, then rebuilds each
        /// character from a run of three codes.
        /// </summary>
        public string DecriptLess(string texto)
        {
            var nova = string.Empty;
            var valores = new List<string>();

            //Obtem os valores inteiros da string criptografada.
            for (var i = 0; i < texto.Length; i++)
            {
                if (!(i % 3 == 0))
                    continue;

                if (i + 3 + (valores.Count * 3) > texto.Length) break;
                // Because valores.Count equals i/3 here, the start index is 2i+3, giving 3, 9, 15
                // and so on; this skips every filler and reads the code after it.
                valores.Add(texto.Substring(i + 3 + (valores.Count * 3), 3));
            }

            texto = string.Empty;

            //Descriptografa string montada de acordo com cada valor inteiro.
            var total = 0;

            // For n characters there are 3n codes, and the bound 3n/2 is at least n. The check on
            // total stops the loop after n passes; "A" takes one pass.
            for (var i = 0; i < valores.Count / 2; i++)
            {
                if (total == valores.Count) break;

                for (var j = 0; j < 3; j++)
                {
                    nova += valores[total];
                    total++;
                }

                var caracter = Convert.ToChar(Convert.ToInt32(nova.Substring(0, 3)));
                var caracter2 = Convert.ToChar(Convert.ToInt32(nova.Substring(3, 3)));
                var caracter3 = Convert.ToChar(Convert.ToInt32(nova.Substring(6, 3)));

                // The three digit characters, such as "065", are parsed as a number and cast back
                // to the original character.
                texto += Convert.ToChar(Convert.ToInt32($"{caracter}{caracter2}{caracter3}"));
                nova = string.Empty;
            }

            return texto;
        }
        #endregion
    }
}
