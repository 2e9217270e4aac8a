/*
 * Two plain holders pair either an asset path or a runtime type with an instance cap and a map of
 * per-layer counts.
 */
using System;
using System.Collections.Generic;

public class AssetRequirement
{
  public string assetPath;
  public int maxInstances;
  public Dictionary<string, int> layerInstanceMap = new Dictionary<string, int>();
}

public class TypeRequirement
{
  public System.Type type;
  public int maxInstances;
  public Dictionary<string, int> layerInstanceMap = new Dictionary<string, int>();
}
