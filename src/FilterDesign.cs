/*
 * Holds the settings of a filter prototype (response type, family, order, alignment, the rate
 * frequencies are divided by, a passband value and a gain in dB) and turns them into a complex
 * frequency response. ComputeResponse maps the alignment to a cutoff level and gets a frequency
 * scale and denominator coefficients for the family. It then evaluates one or two polynomial
 * responses through EvaluateResponse and combines them for the response type. SetResponse and
 * SetFamily snap the dependent fields to the first entry of the Get* lists, while the constructors
 * and plain setters store values unchecked. Serialize and Deserialize store each enum as its index
 * in the static tables, in one fixed field order.
 */
using System;

namespace Acoustics
{
public class FilterDesign : IValueSource, IDeserializer, IFilterSettings, ISerializer
    {
    /// <summary>
    /// The position of a value in each of these tables is the integer that gets persisted, so
    /// reordering or inserting entries changes how stored records decode.
    /// </summary>
    private static readonly FilterType[] responseTable=new FilterType[]{FilterType.LowPass,FilterType.HighPass,
        FilterType.AllPass,FilterType.Peak,FilterType.PeakSymmetric,FilterType.LowShelf,FilterType.HighShelf};
    private static readonly FilterShape[] familyTable=new FilterShape[]{FilterShape.Butterworth,FilterShape.LinkwitzRiley,
        FilterShape.Bessel,FilterShape.SallenKey};
    private static readonly FilterAlignment[] alignmentTable=new FilterAlignment[]{FilterAlignment.None,FilterAlignment.Db3,
        FilterAlignment.Db6,FilterAlignment.PhaseMatched};
    private FilterType response;
    private FilterShape family;
    private int order;
    private double sampleRate;
    private FilterAlignment alignment;
    private double passbandFrequency, attenuation;
    public FilterDesign()
        {
            Initialize(FilterType.LowPass,FilterShape.Butterworth,2,1d,10d,FilterAlignment.Db3,1000d);
        }
    public FilterDesign
	(
	FilterType type,
	FilterShape shape,
	int filterOrder,
	double passband,
	double gain,FilterAlignment filterAlignment,double rate
	)
        {
            Initialize(type,shape,filterOrder,passband,gain,filterAlignment,rate);
        }
    /// <summary>
    /// Stores the arguments as given, so a design can hold an order or alignment that
    /// GetValidOrders or GetValidRipples would not offer.
    /// </summary>
    private void Initialize
	(
	FilterType type,
	FilterShape shape,
	int filterOrder,double passband,double gain,
	FilterAlignment filterAlignment,double rate
	)
        {
            response=type;
            family=shape;
            order=filterOrder;
            passbandFrequency=passband;
            attenuation=gain;
            alignment=filterAlignment;
            sampleRate=rate;
        }
	
	public FilterDesign CopyDesign()
	    {
	    	return new FilterDesign(response,family,order,passbandFrequency,attenuation,alignment,sampleRate);
	    }
	    
    public FilterType Response
        {
            get {return response;}
        }
    public FilterShape Family
        {
            get {return family;}
        }
    public int Order
        {
            get {return order;}
        }
    /// <summary>
    /// Reads and writes the sampleRate field, which EvaluateResponse divides each frequency by;
    /// with the -3 dB Butterworth alignment the response is 3 dB down where the frequency equals
    /// this value.
    /// </summary>
    public double Frequency
        {
            get {return sampleRate;}
            set {sampleRate=value;}
        }
    public FilterAlignment Alignment
        {
            get {return alignment;}
        }
    public double Attenuation
        {
            get {return attenuation;}
            set {attenuation=value;}
        }
    public double PassbandFrequency
        {
            get {return passbandFrequency;}
            set {passbandFrequency=value;}
        }
    public void SetRipple(FilterAlignment value)
    	{
    		alignment=value;
    	}

    /// <summary>
    /// A value missing from the list falls back to its first entry; for a family without its own
    /// ripple row, that is the enum's default value.
    /// </summary>
    private void ValidateAlignment
		(
		)
        {
            FilterAlignment[] valid=GetValidRipples();
            bool found=false;
            
            foreach (FilterAlignment candidate in valid)
            	{
            		if(candidate==alignment)
            			{
            				found=true;
            				break;
            			}
            	}
            if(!found)
            	{
            		alignment=valid[0];
            	}
        }
    public void SetOrder(int value)
        {
            order=value;
        }
    private void ValidateOrder()
    	{
            int[] valid=GetValidOrders();
            bool found=false;
            
            foreach (int candidate in valid)
            	{
            		if(candidate==order)
            			{
            				found=true;
            				break;
            			}
            	}
            if(!found)
            	{
            		order=valid[0];
            		return;
            	}
    	}
    /// <summary>
    /// The order is checked before the alignment, and both lists are read for the new family; the
    /// family itself is not checked against GetFamilies here.
    /// </summary>
    public void SetFamily(FilterShape value)
        {
            family=value;
            ValidateOrder();
            ValidateAlignment();
        }
    private void ValidateFamily()
    	{
            FilterShape[] valid=GetFamilies();
            bool found=false;
            
            foreach (FilterShape candidate in valid)
            	{
            		if(candidate==family)
            			{
            				found=true;
            				break;
            			}
            	}
            if(!found)
            	{
            		family=valid[0];
            		return;
            	}
    	}
    /// <summary>
    /// The family goes first because the allowed orders and alignments depend on it. Example:
    /// switching a Butterworth design to Peak leaves only SallenKey, so the family becomes
    /// SallenKey, the order snaps to 2, and the alignment takes the default-valued entry.
    /// </summary>
    public void SetResponse(FilterType value)
        {
            response=value;
            ValidateFamily();
            ValidateOrder();
            ValidateAlignment();
        }
        
        /// <summary>
        /// Evaluates c0 / (c0 + c1 s + c2 s^2 + ...) with s = j*scale*f/rate, or s =
        /// -j*scale*rate/f for the high-pass form, which mirrors the response about f = rate.
        /// Example: coefficients {1,1}, scale 1 and f = rate give s = j and 1/(1+j) = 0.5 - 0.5j. A
        /// negative scale turns s into -s.
        /// </summary>
        private void EvaluateResponse
		(
		double[] coefficients,double[] frequencies,double rate,double scale,bool highPass,
		out Complex[] result
		)
		{
			result=new Complex[frequencies.Length];
			
			Complex numerator=new Complex(coefficients[0],0);
			
			for(int j=0;j<frequencies.Length;j++)
				{
					double argument=scale;
					if(highPass)
						{
							argument*= -(1/(frequencies[j]/rate));
						}
					else
						{
							argument*=frequencies[j]/rate;
						}
					Complex s=new Complex(0,argument);
					Complex power=new Complex(1,0);
					
					result[j]=new Complex(coefficients[0],0);
					
					for(int i=1;i<coefficients.Length;i++)
						{
							power*=s;
						result[j]+=coefficients[i]*power;
						}
					
					result[j]=numerator/result[j];
				}
		}
	/// <summary>
	/// Calculates the complex response of the filter at the given frequencies.
	/// </summary>
  public void ComputeResponse
		(
        double[] frequencies,out Complex[] result
        )
        {
            double cutoff,normalization=1,gainScale=1;
            double[] coefficients=new double[0];bool phaseMatched=false;
            result=new Complex[frequencies.Length];
            // The level is the squared magnitude the normalization aims for at f = rate: 1/2 for
            // -3 dB, 1/4 for -6 dB, and 1 for everything else.
            switch(alignment)
                {
                case FilterAlignment.Db3:
                    cutoff=1.0/2.0;
                    break;
                case FilterAlignment.Db6:
                    cutoff=1.0/4.0;
                    break;
                case FilterAlignment.PhaseMatched:
                    cutoff=1.0;
                    phaseMatched=true;
                    break;
                default:
                    cutoff=1.0;
                    break;
                }
            switch(family)
                {
                // ButterworthNormalization needs a level below 1; GetValidRipples offers
                // Butterworth only the -3 dB alignment.
                case FilterShape.Butterworth:
                    normalization=ButterworthNormalization(order,cutoff);
                    ButterworthCoefficients(order,out coefficients);
                    break;
                case FilterShape.Bessel:
                    if(cutoff!=1.0)
                        {
                            normalization=BesselNormalization(order,cutoff);
                        }
                    else if(phaseMatched)
                        {
                            normalization=BesselPhaseNormalization(order);
                        }
                    BesselCoefficients(order,out coefficients);
                    break;
                // Uses a Butterworth of half the order at the -3 dB level, and the last step
                // squares the response. gainScale halves the dB gain because squaring doubles it:
                // 10 dB gives 10^0.25 ≈ 1.778, and 1.778^2 ≈ 3.162, which is 10 dB.
                case FilterShape.LinkwitzRiley:
                    double halfCutoff=1.0/2.0;
                    int stages=order/2;
                    normalization=ButterworthNormalization(stages,halfCutoff);
                    ButterworthCoefficients(stages,out coefficients);
                    gainScale=0.5;
                    break;

                case FilterShape.SallenKey:
                    SecondOrderCoefficients(order,passbandFrequency,out coefficients);
                    normalization=1.0;
                    break;
                }
            if(response==FilterType.LowPass)
                {
                    EvaluateResponse(coefficients,frequencies,sampleRate,normalization,false,out result);
                }
            else if(response==FilterType.HighPass)
                {
                    EvaluateResponse(coefficients,frequencies,sampleRate,normalization,true,out result);
                }
            else if(response==FilterType.AllPass)
                {
                    // H(s)/H(-s) equals D(-s)/D(s); for real coefficients its magnitude is 1 at
                    // every frequency and only the phase turns. forward is taken as the result
                    // after the division.
                    Complex[] forward,backward;
                    EvaluateResponse(coefficients,frequencies,sampleRate,normalization,false,out forward);
                    EvaluateResponse(coefficients,frequencies,sampleRate,-normalization,false,out backward);
                    SignalMath2.Divide(forward,backward);
                    result=forward;
                }
            else if(response==FilterType.Peak || response==FilterType.PeakSymmetric)
                {
                    // Low-pass plus high-pass is negated and then 1 is added, giving B = 1 - (LP +
                    // HP), and the result is 1 + (level - 1)*B. For Sallen-Key order 2 at f =
                    // rate, LP = -jp and HP = +jp (p = passbandFrequency) cancel, so the centre
                    // gain is exactly level, about 3.162 for 10 dB.
                    Complex[] forward,backward;
                    EvaluateResponse(coefficients,frequencies,sampleRate,normalization,false,out forward);
                    EvaluateResponse(coefficients,frequencies,sampleRate,normalization,true,out backward);
                    SignalMath2.Add(forward,backward);
                    SignalMath2.Multiply(forward,new Complex(-1,0));
                    SignalMath2.Add(forward,new Complex(1,0));
                    // A PeakSymmetric design with a negative attenuation computes the level from
                    // the negated value.
                    if(response==FilterType.PeakSymmetric && attenuation<0)
                        {
                            double level=Math.Pow(10,gainScale*(-attenuation)/20);
                            SignalMath2.Multiply(forward,new Complex(level-1,0));
                            SignalMath2.Add(forward,new Complex(1,0));
                            SignalMath2.Divide(forward,new Complex(1,0));
                        }
                    else
                        {
                            double level=Math.Pow(10,gainScale*attenuation/20);
                            SignalMath2.Multiply(forward,new Complex(level-1,0));
                            SignalMath2.Add(forward,new Complex(1,0));
                        }
                    result=forward;
                }
            else if(response==FilterType.LowShelf || response==FilterType.HighShelf)
                {
                    // The shelved branch is scaled by level, and for order 2 the other branch is
                    // negated before the two are summed. Example: 6 dB gives level ≈ 1.995.
                    Complex[] lower,upper;
                    EvaluateResponse(coefficients,frequencies,sampleRate,normalization,false,out lower);
                    EvaluateResponse(coefficients,frequencies,sampleRate,normalization,true,out upper);
                    double level=Math.Pow(10,gainScale*attenuation/20);
                    if(response==FilterType.LowShelf)
                        {
                            SignalMath2.Multiply(lower,new Complex(level,0));
                            if(order==2)
                                {
                                    SignalMath2.Multiply(upper,new Complex(-1,0));
                                }
                        }
                    else
                        {
                            if(order==2)
                                {
                                    SignalMath2.Multiply(lower,new Complex(-1,0));
                                }
                            SignalMath2.Multiply(upper,new Complex(level,0));
                        }
                    SignalMath2.Add(lower,upper);
                    result=lower;
                }
				// Multiplies the response by itself. For order 4 at f = rate the half response has
				// |H|^2 = 0.5, so the result sits at -6 dB.
				if(family==FilterShape.LinkwitzRiley)
					{
						SignalMath2.Multiply(result,result);
					}
        }
	/// <summary>
	/// True only for peak and shelf types whose attenuation is exactly 0.
	/// </summary>
	public bool IsAttenuationFree()
		{
			switch(response)
				{
					case FilterType.LowPass:
					case FilterType.HighPass:
					case FilterType.AllPass:
						return false;
					case FilterType.Peak:
					case FilterType.PeakSymmetric:
					case FilterType.LowShelf:
					case FilterType.HighShelf:
						if(attenuation==0)
							{
								return true;
							}
						return false;
				}
				return false;
		}
	public FilterType[] GetResponseTypes()
		{
			return new FilterType[]{FilterType.LowPass,FilterType.HighPass,FilterType.AllPass,FilterType.Peak,FilterType.PeakSymmetric,FilterType.LowShelf,FilterType.HighShelf};
		}
	/// <summary>
	/// Peak and shelf types allow only Sallen-Key; an unlisted response yields null.
	/// </summary>
	public FilterShape[] GetFamilies()
		{
			switch(response)
				{
					case FilterType.LowPass:
					case FilterType.HighPass:
						return new FilterShape[]{FilterShape.Butterworth,FilterShape.LinkwitzRiley,FilterShape.Bessel};
					case FilterType.AllPass:
						return new FilterShape[]{FilterShape.Butterworth,FilterShape.LinkwitzRiley,FilterShape.Bessel,FilterShape.SallenKey};
					case FilterType.Peak:
					case FilterType.PeakSymmetric:
					case FilterType.LowShelf:
					case FilterType.HighShelf:
						return new FilterShape[]{FilterShape.SallenKey};
					default:
						return null;
				}
		}
	/// <summary>
	/// Keyed by family, then response. The Chebyshev families share the Butterworth/Bessel row, and
	/// any family without a row allows only order 1. Linkwitz-Riley offers only even orders, to
	/// match the halving in ComputeResponse.
	/// </summary>
	public int[] GetValidOrders()
		{
			switch(family)
				{
					case FilterShape.Butterworth:
					case FilterShape.ChebyshevI:
					case FilterShape.ChebyshevII:
					case FilterShape.Bessel:
						switch(response)
							{
								case FilterType.Peak:
								case FilterType.PeakSymmetric:
									return new int[]{2,3,4,5,6,7,8};
								default:
									return new int[]{1,2,3,4,5,6,7,8};
							}
					case FilterShape.LinkwitzRiley:
						switch(response)
							{
                                case FilterType.Peak:
								case FilterType.PeakSymmetric:
									return new int[]{4,6,8};
								default:
									return new int[]{2,4,6,8};
							}
					case FilterShape.SallenKey:
						switch(response)
							{
								case FilterType.PeakSymmetric:
									return new int[]{2};
								case FilterType.Peak:
									return new int[]{2};
								case FilterType.LowShelf:
									return new int[]{1};
								case FilterType.HighShelf:
									return new int[]{1};
								default:
									return new int[]{1,2};
							}
					default:
						return new int[]{1};
				}
		}
	/// <summary>
	/// The first entry is what ValidateAlignment falls back to. Families without a row, Sallen-Key
	/// among them, get a one-element array holding the enum's default value.
	/// </summary>
	public FilterAlignment[] GetValidRipples()
		{
			switch(family)
				{
					case FilterShape.Butterworth:
						return new FilterAlignment[]{FilterAlignment.Db3};
					case FilterShape.Bessel:
						return new FilterAlignment[]{FilterAlignment.Db3,FilterAlignment.Db6,FilterAlignment.PhaseMatched};
					case FilterShape.LinkwitzRiley:
						return new FilterAlignment[]{FilterAlignment.Db6};
					default:
						return new FilterAlignment[1];
				}
		}
	public bool IsAlwaysValid()
		{
			return true;
		}
	public bool UsesRipple()
		{
			switch(family)
				{
					case FilterShape.Butterworth:
					case FilterShape.Bessel:
					case FilterShape.LinkwitzRiley:
						return true;
					default:
						return false;
				}
		}
	public bool IsCascadable()
		{
			switch(family)
				{
					case FilterShape.LinkwitzRiley:
						if(order>1)
							{
								return true;
							}
						return false;
					default:
						return false;
				}
		}
	/// <summary>
	/// True for the peak and shelf types, whose attenuation is applied as gain in ComputeResponse.
	/// </summary>
	public bool HasStopbandAttenuation()
		{
			switch(response)
				{
					case FilterType.Peak:
					case FilterType.PeakSymmetric:
						return true;
					case FilterType.LowShelf:
					case FilterType.HighShelf:
						return true;
					default:
						return false;
				}
		}
	
	/// <summary>
	/// Coefficient k of the reverse Bessel polynomial, (2n-k)! / (2^(n-k) k! (n-k)!). For n = 2
	/// this gives 3, 3, 1, i.e. 3 + 3s + s^2; the numerator c0 = 3 makes the gain at f = 0 equal to
	/// 1.
	/// </summary>
	private double BesselCoefficient(int filterOrder,int index)
		{
        	return MathUtil.Factorial(2*filterOrder-index)/(Math.Pow(2,filterOrder-index)*MathUtil.Factorial(index)*MathUtil.Factorial(filterOrder-index));
		}
	private void BesselCoefficients(int filterOrder,out double[] coefficients)
		{
		coefficients=new double[filterOrder+1];
    	
    	for(int index=0;index<=filterOrder;index++)
        	{
        		coefficients[index]=BesselCoefficient(filterOrder,index);
        	}
		}
	/// <summary>
	/// Fixed scales for orders 1 to 8 when the level is exactly 1/2 or 1/4. The exact double
	/// comparison works because ComputeResponse assigns those literal values. Anything else returns
	/// 1.
	/// </summary>
	private double BesselNormalization(int filterOrder,double level)
		{
		switch(level==1/2d)
			{
				case true:
					switch(filterOrder)
						{
							case 1:
								return 1;
							case 2:
								return 1.36165412871613;
							case 3:
								return 1.75567236868121;
							case 4:
								return 2.11391767490422;
							case 5:
								return 2.42741070215263;
							case 6:
								return 2.70339506120292;
							case 7:
								return 2.95172214703872;
							case 8:
								return 3.17961723751065;
							default:
								break;
						}
					break;
				default:
					switch(level==1/4d)
						{
							case true:
								switch(filterOrder)
									{
										case 1:
											return 1.73205080756888;
										case 2:
											return 1.97694888987955;
										case 3:
											return 2.42454770439973;
										case 4:
											return 2.88602284792378;
										case 5:
											return 3.32415542718002;
										case 6:
											return 3.72655755891719;
										case 7:
											return 4.09207415068004;
										case 8:
											return 4.42556630305568;
									}
								break;
							default:
								break;
						}
							break;
			}
		return 1;
		}
	private double BesselPhaseNormalization(int filterOrder)
		{
		switch(filterOrder)
			{
				case 1:
					return 1.0000000232051;
				case 2:
					return 1.73205084237653;
				case 3:
					return 2.48134247792628;
				case 4:
					return 3.24037034920393;
				case 5:
					return 4.00574980621619;
				case 6:
					return 4.77560085578494;
				case 7:
					return 5.5487473277673;
				case 8:
					return 6.32439553519847;
			}
		return 1;
		}
	/// <summary>
	/// Builds a_0 = 1 and a_k = a_(k-1) * r * cos((k-1)pi/2n) / sin(k pi/2n), with r = (1/n)^(1/n),
	/// from a_0 on each call. For n = 2, r ≈ 0.7071, a_1 = 1 and a_2 = 0.5.
	/// </summary>
	private double ButterworthCoefficient(int filterOrder,int index)
    	{
        	int stages=filterOrder;
        	
        	int count=index;
        	double root=Math.Pow(1/((double)stages),1/((double)stages));
        	double[] terms=new double[1+count];
        	terms[0]=1;
        	for(int k=1;k<=count;k++)
            	{
            		terms[k]=terms[k-1]*root*
                	(Math.Cos((k-1)*Math.PI/(2*stages))/
                	Math.Sin(k*Math.PI/(2*stages)));
            	}
        	return terms[count];
    	}
	/// <summary>
	/// Reversed so that index i holds the coefficient of s^i: for n = 2 the array is {0.5, 1, 1}.
	/// </summary>
	private void ButterworthCoefficients(int filterOrder,out double[] coefficients)
		{
		coefficients=new double[filterOrder+1];

    	for(int index=0;index<=filterOrder;index++)
        	{
        		coefficients[index]=ButterworthCoefficient(filterOrder,filterOrder-index);
        	}   
		}
	/// <summary>
	/// Returns r / (1/sqrt(1/level - 1))^(1/n). For level 1/2 the divisor is 1, so n = 2 gives
	/// 0.7071. At f = rate, s = j0.7071 and the denominator becomes j0.7071, so |H| = 0.5/0.7071 ≈
	/// 0.707, which is -3 dB.
	/// </summary>
	private double ButterworthNormalization(int filterOrder,double level)
		{
        	int stages=filterOrder;
        	double root=Math.Pow(1/((double)stages),1/((double)stages));
        	double ratio=Math.Sqrt(1/level-1);
        	double scale=Math.Pow(1/ratio,1/((double)stages));
        	return root/scale;
		}
	/// <summary>
	/// Order 1 gives 1 + s. Any other order is treated as 2 and gives 1 + s/p + s^2 with p =
	/// passbandFrequency; at s = j the denominator is j/p, so the magnitude at f = rate equals p.
	/// </summary>
	private void SecondOrderCoefficients(int filterOrder,double passband,out double[] coefficients)
		{
		if(filterOrder==1)
			{
				coefficients=new double[filterOrder+1];
				coefficients[0]=1;
				coefficients[1]=1;
				return;
			}
				filterOrder=2;
				coefficients=new double[filterOrder+1];
					coefficients[0]=1;
				coefficients[1]=1/passband;
				coefficients[2]=1;
		}
	/// <summary>
	/// The record is an Int32 length, an Int16 version (only 0 is accepted), Int16 flags, then the
	/// fields in Serialize's order. Negative flags skip the body and return 0. A table index out of
	/// range keeps the current value, and nothing else is validated. The reader ends at start +
	/// length.
	/// </summary>
	public int Deserialize(IDataReader reader)
		{
        	long start=reader.GetPosition();
        	int length=reader.ReadInt32();
        	if(length<=0)
        		{
        			return -1;
        		}
			short version=reader.ReadInt16();
			if(version<0 || version>0)
				{
					return -1;
				}
        	
        	short flags=reader.ReadInt16();
        	if(flags<0)
            	{
                	reader.SetPosition(start+length);
                	return 0;
            	}
            
			int responseIndex=reader.ReadInt32();

			if(responseIndex>=0 && responseIndex<responseTable.Length)
				{
					response=responseTable[responseIndex];
				}

			int familyIndex=reader.ReadInt32();

			if(familyIndex>=0 && familyIndex<familyTable.Length)
				{
					family=familyTable[familyIndex];
				}

			order=reader.ReadInt32();
			sampleRate=reader.ReadDouble();

				int alignmentIndex=reader.ReadInt32();

				if(alignmentIndex>=0 && alignmentIndex<alignmentTable.Length)
					{
						alignment=alignmentTable[alignmentIndex];
					}
				// Skips the reserved double that Serialize writes.
				reader.ReadDouble();
				passbandFrequency=reader.ReadDouble();
				
				attenuation=reader.ReadDouble();

        	reader.SetPosition(start+length);
        	return 0;
		}
	/// <summary>
	/// The values between WritePlaceholder and BackPatch must keep the order Deserialize reads. The
	/// second Int16 is the flags value, 0 here, so these records are never skipped on reading.
	/// </summary>
	public void Serialize
		(
		IDataWriter writer
		)
		{
			OffsetMarker marker=new OffsetMarker(writer);
		
			marker.WritePlaceholder();
				/*version*/
				writer.WriteInt16((short)0);
				writer.WriteInt16((short)0);
				/*the filter type*/
				
				int responseIndex=-1;
				
				// An enum missing from its table is written as -1, which makes Deserialize keep
				// the field's current value.
				for(int i=0;i<responseTable.Length;i++)
					{
						if(responseTable[i]==response)
							{
								responseIndex=i;
								break;
							}
					}
				
				writer.WriteInt32(responseIndex);
				
                /*the family*/
                
                int familyIndex=-1;
                
				for(int i=0;i<familyTable.Length;i++)
					{
						if(familyTable[i]==family)
							{
								familyIndex=i;
								break;
							}
					}
				
				writer.WriteInt32(familyIndex);
                
                /*the order*/
                writer.WriteInt32(order);
                /*the sampling frequency*/
                writer.WriteDouble(sampleRate);
                
				int alignmentIndex=-1;

				for(int i=0;i<alignmentTable.Length;i++)
					{
						if(alignmentTable[i]==alignment)
							{
								alignmentIndex=i;
								break;
							}
					}				
				
                writer.WriteInt32(alignmentIndex);
				/*reserved*/
				writer.WriteDouble(0);
				
				/*the passband frequency*/
				writer.WriteDouble(passbandFrequency);
				
				/*the attenuation*/
				writer.WriteDouble(attenuation);
            marker.BackPatch();
		}	

		object IValueSource.GetValue()
			{
				return CopyDesign();
			}
    	/// <summary>
    	/// Evaluates an eighth-order Bessel low-pass at f = rate. Multiplying by the conjugate
    	/// leaves |H|^2 in the real part; nothing is checked or returned.
    	/// </summary>
    	internal static void TestBesselLowPass()
    		{
			FilterDesign design=new FilterDesign(
			FilterType.LowPass,FilterShape.Bessel,8,1,10,FilterAlignment.Db3,1000);
			
			double[] frequencies=new double[]{1000};
			
			Complex[] values;
			
			design.ComputeResponse(frequencies,out values);
			
			values[0]=values[0]*new Complex(values[0].Real,-values[0].Imaginary);
    		}
    	/// <summary>
    	/// With order 2 and passband 1 at f = rate, the low-pass and high-pass terms cancel, so the
    	/// value is the 10 dB level ≈ 3.162 and |H|^2 ≈ 10.
    	/// </summary>
    	internal static void TestSallenKeyPeak()
    		{
			FilterDesign design=new FilterDesign(
			FilterType.Peak,FilterShape.SallenKey,2,1,10,FilterAlignment.Db3,1000);
			
			double[] frequencies=new double[]{1000};
			
			Complex[] values;
			
			design.ComputeResponse(frequencies,out values);
			
			values[0]=values[0]*new Complex(values[0].Real,-values[0].Imaginary);
    		}
    	internal static void TestConstructors
    		(
    		)
    		{
			FilterDesign peak=new FilterDesign
				(
				FilterType.Peak,FilterShape.SallenKey,2,1,10,FilterAlignment.Db3,1000
				);
			FilterDesign flatPeak=new FilterDesign
				(
				FilterType.Peak,FilterShape.SallenKey,2,1,0,FilterAlignment.Db3,1000
				);
			FilterDesign lowPass=new FilterDesign
				(
				FilterType.LowPass,FilterShape.Bessel,8,1,10,FilterAlignment.Db3,1000
				);
			
			FilterDesign allPass=new FilterDesign
				(
				FilterType.AllPass,FilterShape.Butterworth,8,1,10,FilterAlignment.Db3,2000
				);
    		}
    
    }
}
