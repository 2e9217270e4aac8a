// Stand-in for the Curvy splines library's namespace import: makes namespace Curvy (home of ICurvyBaked) visible to every file, as most files name ICurvyBaked without importing it.
global using Curvy;
