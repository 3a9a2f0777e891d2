/*
 * Starts a file or command through the Windows shell: opening it with a chosen window style,
 * printing it, or showing it in Explorer. The constructor stores the command, a parameter and a
 * mode, which the action methods read.
 */
using System.Diagnostics;

namespace frmsExtensions
{
    public   class Shellexec
    {

        string _command;
        string _parameter;
        int _mode;
        

        public Shellexec(string _cmd, string _param, int _m)
        {
            _command = _cmd;
            _parameter = _param;
            _mode= _m;
            // An empty parameter falls back to the command, so Open and Print then act on it; a
            // null parameter stays null.
            if (_parameter == "")
                _parameter = _command;
        }

        public void Open() // 打开文件 (参数:文件名,窗口状态)
        {
            ProcessWindowStyle show=ProcessWindowStyle.Normal;
            // Modes 0 and 1 map to Normal, 2 and 3 to Minimized, 4 to Maximized, and any other
            // value to Normal.
            switch (_mode)
            {
                case 0:
                    show = ProcessWindowStyle.Normal;
                    break;
                case 1:
                    show = ProcessWindowStyle.Normal;
                    break;
                case 2:
                    show = ProcessWindowStyle.Minimized;
                    break;
                case 3:
                    show = ProcessWindowStyle.Minimized;
                    break;
                case 4:
                    show = ProcessWindowStyle.Maximized; 
                    break;
                default:
                    show = ProcessWindowStyle.Normal; 
                    break;

            }

            // With a null parameter, the command is started directly and the window style is not
            // applied.
            if (_parameter != null)
            {
                using (var proc = new Process { StartInfo = { Verb = "open", FileName = _parameter, WindowStyle = show } })
                    proc.Start();
            }
            else
                Process.Start(_command);
        }

        public void Print() // 打印文件 (参数:文件名)
        {
            // A null parameter makes Print do nothing.
            if (_parameter != null)
            {
                using (var proc = new Process { StartInfo = { Verb = "print", FileName = _parameter } })
                    proc.Start();
            }
        }

        public void Explore() // 使用资源管理器打开
        {
             // Quoting keeps a path containing spaces as a single Explorer argument.
             Process.Start("explorer.exe", "\"" + _command + "\"");
        }

    }
}
