// Stand-in for the Android host's I18N.West assembly (Mono's western code pages): CP850 hands on to
// .NET's own code-page encoding.
using System.Text;

namespace I18N.West
{
    public class CP850 : Encoding
    {
        private static readonly Encoding encoding = CodePagesEncodingProvider.Instance.GetEncoding(850);

        public CP850() : base(850) { }

        public override int GetByteCount(char[] chars, int index, int count) => encoding.GetByteCount(chars, index, count);
        public override int GetBytes(char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex) => encoding.GetBytes(chars, charIndex, charCount, bytes, byteIndex);
        public override int GetCharCount(byte[] bytes, int index, int count) => encoding.GetCharCount(bytes, index, count);
        public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex) => encoding.GetChars(bytes, byteIndex, byteCount, chars, charIndex);
        public override int GetMaxByteCount(int charCount) => encoding.GetMaxByteCount(charCount);
        public override int GetMaxCharCount(int byteCount) => encoding.GetMaxCharCount(byteCount);
    }
}
