/*
 * Keeps a moving average of the last size samples: a circular buffer holds each sample divided by
 * size, and value is the running sum of every slot.
 */
namespace Obratia.Episode
{
	public class MeanFilter
	{
		private		float[]		filter;
		private		int			current;
		private		float		value;
		private		int			size;
		
		#region Constructor
		
		public MeanFilter(int size)
		{
			Init(size,0); 
		}
		
		public MeanFilter(int size, float value)
		{
			Init(size, value);
		}
		
		#endregion
		
		#region Properties
		
		public int Size
		{
			get { return size; }
		}
		
		public float Value 
		{
			set 
			{ 
				for (int i=0; i<size; i++)
					filter[i]=value/size;
				
				this.value	= value;
			}
			get { return value; }
		}
		
		#endregion Properties
			
		#region Methods
		
		/// <summary>
		/// Swaps the oldest slot's share for the new one; with size 4 starting from 0, Add(8)
		/// writes 2, so value becomes 2.
		/// </summary>
		public void Add(float value)
		{
			current ++;
			if (current == size)
				current =0;
			
			float net	= value/size;
			
			this.value	+= net - filter[current];
			filter[current] = net; 
			
		}
		
		private void Init(int size, float value)
		{
			filter	= new float[size];
			this.size	= size;
			Value	= value;
		}
		
		#endregion Methods
	}
}
