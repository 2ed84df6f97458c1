// log4net reads its configuration from Web.config when the application first logs.
[assembly: log4net.Config.XmlConfigurator]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("dravavio.Tests")]
