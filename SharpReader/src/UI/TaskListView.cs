using System.Windows.Forms;
using log4net;
using SharpReader.Model;
using global::QuabeTro.Windows.Forms;

namespace SharpReader.UI {
}
