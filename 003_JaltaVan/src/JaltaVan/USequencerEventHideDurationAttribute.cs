/*
 * An empty marker attribute that the audio event classes carry.
 */
using System;

namespace JaltaVan 
{

public class USequencerEventHideDurationAttribute : Attribute
{
}
}
