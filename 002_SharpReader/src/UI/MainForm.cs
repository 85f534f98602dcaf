using System.Drawing.Text;
using System.Windows.Forms;
using log4net;
using log4net.Config;
using SharpReader.Model;
using SharpReader.Properties;
using SharpReader.Util;
using System.Security.Principal;
using System.Security.AccessControl;
using Microsoft.Win32;

namespace SharpReader.UI {
}
