using System.Xml.Serialization;
using System.Windows.Forms;
using log4net;
using SharpReader.Model;
using SharpReader.Rssreader;

namespace SharpReader.Plugin {
}
