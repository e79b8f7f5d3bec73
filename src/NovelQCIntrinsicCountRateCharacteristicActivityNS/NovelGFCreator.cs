/*
 * Factory that advertises one class name and builds a new
 * NovelQCIntrinsicCountRateCharacteristicActivity for it; CreateObject returns null for any other
 * name.
 */
using NovelGeneralCreatorNS;

namespace NovelQCIntrinsicCountRateCharacteristicActivityNS
{
    class NovelGFCreator : INovelGeneralCreator
    {
        private string[] SupportClassNames = new string[] {
                 "NovelQCIntrinsicCountRateCharacteristicActivity"
        };

        public string[] GFClassList
        {
            get
            {
                return SupportClassNames;
            }

            // Assigned values are ignored, so the list stays fixed.
            set
            {
            }
        }

        public object CreateObject(string strClassName)
        {
            object pObject = null;
            switch (strClassName)
            {
                case "NovelQCIntrinsicCountRateCharacteristicActivity":
                    pObject = new NovelQCIntrinsicCountRateCharacteristicActivity();
                    break;
            }

            return pObject;
        }
    }
}
