using UnityEngine;
using System.Diagnostics;
using System;
using Debug = UnityEngine.Debug;

public class LoadPython : MonoBehaviour
{
    string sArguments = "Measurement.py";
    // Use this for initialization
    void Start()
    {
        // Runs once at start with fixed numeric arguments that are passed to the script after its
        // path.
        RunPythonScript(sArguments, "-u", "240", "203", "193", "408", "508");
    }

    // Update is called once per frame
    void Update()
    {

    }
    /// <summary>
    /// 调用python
    /// </summary>
    /// <param name="sArgName">脚本路径</param>
    /// <param name="args">执行参数</param>
    private void RunPythonScript(string sArgName, string args = "", params string[] script_Args)
    {
        Process p = new Process();
        //设定程序名
        p.StartInfo.FileName = "python.exe";
        //加载Python程序文件路径
        String path = "\"" + Application.dataPath + "/Resources/" + sArgName + "\"";
        //设定程式执行参数
        foreach (string s in script_Args)
            path += " " + s;
        // The args string (the interpreter's own options) goes before the script path, the numeric
        // arguments after it.
        path = args + " " + path;
        p.StartInfo.UseShellExecute = false;
        p.StartInfo.Arguments = path;
        p.StartInfo.RedirectStandardOutput = true;
        p.StartInfo.RedirectStandardInput = true;//接受来自调用程序的输入信息
        p.StartInfo.RedirectStandardError = true;//重定向标准错误输出
        p.StartInfo.CreateNoWindow = true;//不显示程序窗口
        p.Start();
        p.OutputDataReceived += new DataReceivedEventHandler(Out_RecvData);
        p.BeginOutputReadLine();
        // Standard error is read too, so a script that writes much to it can't fill the pipe and stall.
        p.BeginErrorReadLine();
        Console.ReadLine();
        // The wait runs off the calling thread, so Start returns at once; the process is released
        // when it exits.
        System.Threading.ThreadPool.QueueUserWorkItem(_ => { p.WaitForExit(); p.Close(); });//等待程序执行完退出进程

    }
    /// <summary>
    /// 输出收到的数据
    /// </summary>
    private void Out_RecvData(object sender, DataReceivedEventArgs e)
    {
        if (!String.IsNullOrEmpty(e.Data))
        {
            Debug.Log(e.Data);
        }
    }

}
