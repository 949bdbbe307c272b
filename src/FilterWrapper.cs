/*
 * Attaches a FourierSignal to the UnityFilterBase behaviour so it can be drawn as a curve,
 * classified, copied and persisted with the base fields. CreateCurve takes the curve from the
 * source and, unless the filter is bypassed, subtracts a phase curve built from the signal.
 * Serialize and Deserialize put the base fields and the signal into one length-prefixed record.
 */
namespace Acoustics
{
	public class FilterWrapper : UnityFilterBase, IValueSource, IDisplayable, IDeserializer, IFilterState, IFilterSettings, ISerializer
		{
			private FourierSignal signal;
			public FilterWrapper()
				{
					signal=new FourierSignal();
				}
			/// <summary>
			/// The copy gets the base state and a clone of the signal rather than the same
			/// reference.
			/// </summary>
			public FilterWrapper CopyWrapper()
			    {
			    	FilterWrapper result=new FilterWrapper();
			    	
			    	this.CopyStateTo(result);
			    	result.Signal=signal.Clone();
			    	return result;
			    }
			public FourierSignal Signal
				{
					get
						{
							return signal;
						}
					// Keeps the given reference; CopyWrapper is the path that clones.
					set
						{
							signal=value;
						}
				}
            public override FilterKind Kind
                {
                    get
                        {
                            return FilterKind.FirFilter;
                        }
                }
                
		    /// <summary>
		    /// If BuildPhaseCurve returns nonzero, a curve built on a clone of the grid is
		    /// subtracted instead of the phase curve.
		    /// </summary>
		    public override SplineCurve CreateCurve
		        (
		        SpectrumGrid grid
		        )
			    {
			    SplineCurve result=this.CreateCurveFromSource(grid);
			    if(Bypassed)
			        {
			            return result;
			        }
			    SplineCurve curve;
			    VariableInfo info;
                if(FilterDesigner.BuildPhaseCurve(signal,1,0,out curve,out info)!=0)
                    {
                        curve=new SplineCurve(grid.Clone());
                    }
                    result.Subtract(curve);
                    return result;
			    }
		    public override bool IsPassing(bool exact)
			{
			    if(this.Classify(exact)==IsUnityFilterBaseReturn.Accepted)
				    {
					    return true;
				    }

		        return false;
			}
			/// <summary>
			/// Uses the same framing as FilterDesign.Deserialize. A ReadFields failure returns -1
			/// at the current position, while a signal failure first moves the reader to start +
			/// length.
			/// </summary>
			public override int Deserialize
				(
				IDataReader reader
				)
			    {
				    long start=reader.GetPosition();
				
				    int length=reader.ReadInt32();
				
					    if(length<=0)
						    {
							    return -1;
						    }
				
				    short version=reader.ReadInt16();
				
					    if(version!=0)
						    {
							    return -1;
						    }
    	
        		    short flags=reader.ReadInt16();

        		    if(flags<0)
            		    {
	                	    reader.SetPosition(start+length);
        	        	    return 0;
            		    }
			    
				    if(this.ReadFields(reader)!=0)
					    {
						    return -1;
					    }
        		
					    if(signal.Deserialize(reader)!=0)
						    {
                			    reader.SetPosition(start+length);
                			    return -1;
						    }
        	
		            reader.SetPosition(start+length);
            
		            return 0;
			    }
			/// <summary>
			/// The base fields are written before the signal, the order Deserialize reads them.
			/// </summary>
			public override void Serialize
				(
				IDataWriter writer
				)
			    {
			    OffsetMarker marker=new OffsetMarker(writer);
			        
				    marker.WritePlaceholder();
				        short version=0;
				        writer.WriteInt16(version);
				        writer.WriteInt16((short)0);
				        this.WriteFields(writer);
				        signal.Serialize(writer);
				    marker.BackPatch();
			    }
			public override object GetValue()
				{
					return CopyWrapper();
				}
		}
}
