/*
 * Holds one rectangle's integer position and size plus its content, filled either with signature
 * name and text or with a URL, type string and byte data.
 */
namespace EStamper.UI.PdfViewer
{
    public class BoxInfo
    {
        public int x;

        public int y;

        public int width;

        public int height;

        public string signatureName;

        public string key;

        public string text;

        public string url;

        public string boxType;

        public byte[] data;

        /// <summary>
        /// The fields this constructor skips (url, boxType, data) keep their default of null.
        /// </summary>
        public BoxInfo(int _x, int _y, int _width, int _height, string _signatureName, string _key, string _text)
        {
            x = _x;
            y = _y;
            width = _width;
            height = _height;
            signatureName = _signatureName;
            key = _key;
            text = _text;
        }

        /// <summary>
        /// Leaves signatureName and text null; key is the only content field both constructors set.
        /// </summary>
        public BoxInfo(int _x, int _y, int _width, int _height, string _url, string _boxType, string _key, byte[] _data)
        {
            x = _x;
            y = _y;
            width = _width;
            height = _height;
            url = _url;
            boxType = _boxType;
            key = _key;
            data = _data;
        }

    }

}
