// Plain stand-in for Revit's API: what the import creates in a project document (levels, grids,
// family instances, analytical members and panels, boundary conditions, loads). Each is an element
// like any other; it keeps what it was created with so the export and the host can read it back.
