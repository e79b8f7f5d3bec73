/*
 * Exposes one factory method, CreateGFCreator, which returns a new NovelGFCreator instance each
 * time it is called.
 */
using System.Windows;
using NovelQCIntrinsicCountRateCharacteristicActivityNS;

using NovelGeneralCreatorNS;
using NovelProtocolInterface;

namespace NovelGeneralFactoryNS
{
    /// <summary>
    /// DLL 加载类
    /// 加载需要使用的窗口
    /// </summary>
    public class DllMain
    {
        public INovelGeneralCreator CreateGFCreator()
        {
            return new NovelGFCreator();
        }
    }
}
