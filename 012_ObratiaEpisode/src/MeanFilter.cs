namespace Obratia.Episode
{
	/// <summary>
	/// Calculates the moving average for a given size of values.
	/// </summary>
    public class MeanFilter
    {
        /// <summary>
        /// Each slot holds a sample already divided by size, so the running sum of all slots is the
        /// mean itself.
        /// </summary>
        float[]     filter;
        int         current;
        float       value;
        int         size;

	    /// <summary>
	    /// Constructs a new filter.
	    /// </summary>
	    /// <param name="size"></param>
        public MeanFilter(int size)
        {
            Init(size, 0.0F);
        }

	    /// <summary>
	    /// Constructs a new filter.
	    /// </summary>
	    /// <param name="size"></param>
	    /// <param name="value"></param>
        public MeanFilter(int size, float value)
        {
            Init(size, value);
        }

    	/// <summary>
    	/// Gets the filter size.
    	/// </summary>
        public int Size
        {
            get
            {
                return size;
            }
        }

    	/// <summary>
    	/// Gets or sets the filtered value.
    	/// </summary>
        public float Value
        {
            get
            {
                return value;
            }
            set
            {
                // Fills every slot with value/size so that the mean equals the value at once.
                for (int i = 0; i < size; i++)
                    filter[i] = value/size;
                this.value = value;
            }
        }

    	/// <summary>
    	/// Adds a value to the filter.
    	/// </summary>
    	/// <param name="value"></param>
        public void Add(float value)
        {
            // The ring index moves before the write, so the slot replaced is the oldest sample.
            // Starting from zero, the first Add writes slot 1.
            current++;
            if (current == size)
                current = 0;
            float v = value/size;
            // Updates the mean incrementally. Example: size 4, Value 0, Add(8) gives v=2 and a
            // mean of 2. After four such adds the mean is 8.
            this.value += v - filter[current];
            filter[current] = v;
        }

        /// <summary>
        /// Size must be positive: zero makes value/size non-finite and leaves no slot for Add.
        /// </summary>
        private void Init(int size, float value)
        {
            filter = new float[size];            
            this.size = size;
            Value = value;
        }
    }
}
