// The tests reach the GUI's internal classes (LicenseManager).
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Obratia.Tests")]
