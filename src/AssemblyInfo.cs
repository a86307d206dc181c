using System.Reflection;

[assembly: System.Reflection.AssemblyProductAttribute("ModbusMonitor")]
[assembly: System.Reflection.AssemblyVersionAttribute("2.1.1.0")]
[assembly: System.Reflection.AssemblyFileVersionAttribute("2.1.1.0")]
