using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace GalreRo.RemoteCoreSDK.Viewer.Implementation
{
    /// <summary>
    /// Holds raw pixel memory from Marshal.AllocHGlobal, sized width x height x bytes per pixel.
    /// The memory is freed on Dispose and replaced whenever SetProperties is called.
    /// </summary>
    public unsafe sealed class BitmapBuffer : IBitmapBuffer
    {
// Constructors and finalizers:

        /// <summary>
        /// Initializes a new instance of the <see cref="BitmapBuffer"/> class.
        /// </summary>
        /// <param name="width">Width of buffer.</param>
        /// <param name="height">Height of buffer.</param>
        public BitmapBuffer(int width, int height)
        {
            _lock = new Object();
            Init(width, height);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BitmapBuffer"/> class.
        /// </summary>
        /// <param name="width">Width of buffer.</param>
        /// <param name="height">Height of buffer.</param>
        /// <param name = "bitsPerPixel">Bits per pixel.</param>
        public BitmapBuffer(int width, int height, int bitsPerPixel)
        {
            _lock = new Object();
            Init(width, height, bitsPerPixel);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BitmapBuffer"/> class.
        /// </summary>
        /// <param name="width">Width of buffer.</param>
        /// <param name="height">Height of buffer.</param>
        /// <param name="format">The <see cref="PixelFormat"/>.</param>
        public BitmapBuffer(int width, int height, PixelFormat format)
        {
            _lock = new Object();
            Init(width, height, format);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BitmapBuffer"/> class.
        /// </summary>
        public BitmapBuffer()
        {
            // Allocates nothing. Buffer stays zero and CheckSize throws until SetProperties is
            // called.
            _lock = new Object();
        }

        private void DisposeManagedResources()
        {
            // Set before the memory is freed so that later SetProperties calls throw instead of
            // allocating again.
            _isDisposed = true;
            // The empty lock waits until any thread holding _lock has released it, so the memory
            // is not freed while that thread is still inside the lock.
            lock (_lock)
            {
            }
            if (_pointer != null)
            {
                Marshal.FreeHGlobal((IntPtr)_pointer);
                _pointer = null;
            }
        }

        /// <summary>
        /// Goes through Dispose(), so both dispose paths end in DisposeManagedResources, which
        /// frees the memory.
        /// </summary>
        private void DisposeNativeResources()
        {
            Dispose();
        }

        [HandleProcessCorruptedStateExceptions]
        private void Dispose( bool disposing)
        {
            if (disposing)
            {
                DisposeManagedResources();
            }
            else
            {
                DisposeNativeResources();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

// Properties:

        /// <summary>
        /// Gets <c>void*</c> pointer to buffer.
        /// </summary>
        public IntPtr Buffer
        {
            get
            {
                return (IntPtr)_pointer;
            }
        }

        /// <summary>
        /// Gets width of buffer.
        /// </summary>
        public int Width
        {
            get
            {
                return _width;
            }
        }

        /// <summary>
        /// Gets length of buffer in bytes: width x height x bytes per pixel.
        /// </summary>
        public int Lenght
        {
            get
            {
                return _height * _width * _bytesPerPixel;
            }
        }

        /// <summary>
        /// Gets height of buffer.
        /// </summary>
        public int Height
        {
            get
            {
                return _height;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this buffer is changed.
        /// </summary>
        /// <value><c>true</c> if this buffer is changed; otherwise, <c>false</c>.</value>
        public Boolean IsChanged
        {
            get
            {
                return _isChanged;
            }
        }

        /// <summary>
        /// Sets buffer properties.
        /// </summary>
        /// <param name="width">Width of buffer.</param>
        /// <param name="height">Height of buffer.</param>
        /// <param name="bitsPerPixel">Bits per pixel.</param>
        public void SetProperties(int width, int height, int bitsPerPixel)
        {
            // Old pixel contents are not kept. The new block is allocated fresh and _isChanged is
            // reset to false.
            if (_isDisposed)
            {
                throw new ObjectDisposedException("BitmapBuffer");
            }
            // Waits for any current holder of _lock before the old block is released.
            lock (_lock)
            {
            }
            if (_pointer != null)
            {
                Marshal.FreeHGlobal((IntPtr)_pointer);
                _pointer = null;
            }
            Init(width, height, bitsPerPixel);
        }

        /// <summary>
        /// Sets buffer properties.
        /// </summary>
        /// <param name="width">Width of buffer.</param>
        /// <param name="height">Height of buffer.</param>
        /// <param name = "format">The <see cref="PixelFormat"/>.</param>
        public void SetProperties(int width, int height, PixelFormat format)
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException("BitmapBuffer");
            }
            lock (_lock)
            {
            }
            if (_pointer != null)
            {
                Marshal.FreeHGlobal((IntPtr)_pointer);
                _pointer = null;
            }
            Init(width, height, format);
        }

        /// <summary>
        /// Copies the rectangle row by row from memory laid out as this buffer, and marks it changed.
        /// </summary>
        public void CopyFrom(IntPtr source, Rectangle rectangle)
        {
            lock (_lock)
            {
                CheckDisposed();
                CheckSize(rectangle);
                int rowLength = rectangle.Width * _bytesPerPixel;
                for (int y = rectangle.Top; y < rectangle.Bottom; y++)
                {
                    int offset = (y * _width + rectangle.Left) * _bytesPerPixel;
                    System.Buffer.MemoryCopy((sbyte*)source + offset, _pointer + offset, rowLength, rowLength);
                }
                _changedRect = rectangle;
                _isChanged = true;
            }
        }

        private void CheckDisposed()
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException("BitmapBuffer");
            }
        }

        /// <summary>
        /// The rectangle must lie wholly inside the buffer. Right and Bottom are exclusive, so
        /// Right == width and Bottom == height are accepted.
        /// </summary>
        private void CheckSize(Rectangle rectangle)
        {
            if (_pointer == null)
            {
                throw new InvalidOperationException("Bitmap buffer is not initialized");
            }
            if (rectangle.Left < 0 || rectangle.Top < 0 || rectangle.Right > _width || rectangle.Bottom > _height)
            {
                throw new InvalidOperationException("Bitmap buffer does not contain whole rectangle");
            }
        }

        private void Init(int width, int height)
        {
            _width = width;
            _height = height;
            _isChanged = false;
            // 32 bits, that is 4 bytes per pixel.
            _bitsPerPixel = 32;
            _bytesPerPixel = 4;
            _pointer = (sbyte*)Marshal.AllocHGlobal(width * height * _bytesPerPixel);
        }

        private void Init(int width, int height, int bitsPerPixel)
        {
            _width = width;
            _height = height;
            _isChanged = false;
            _bitsPerPixel = bitsPerPixel;
            // Rounds bits up to whole bytes, e.g. 24 gives 3, 15 gives 2 and 1 gives 1.
            _bytesPerPixel = (7 + bitsPerPixel) / 8;
            _pointer = (sbyte*)Marshal.AllocHGlobal(_bytesPerPixel * width * height);
        }

        private void Init(int width, int height, PixelFormat format)
        {
            _width = width;
            _height = height;
            _isChanged = false;
            // Size in bits, e.g. Format24bppRgb gives 24, which rounds to 3 bytes per pixel.
            _bitsPerPixel = Image.GetPixelFormatSize(format);
            _bytesPerPixel = (_bitsPerPixel + 7) / 8;
            _pointer = (sbyte*)Marshal.AllocHGlobal(_height * _width * _bytesPerPixel);
        }

        private sbyte* _pointer = null;
        private Boolean _isDisposed = false;
        private Object _lock;

        private Int32 _bytesPerPixel;
        private Int32 _bitsPerPixel;
        private Int32 _width;
        private Int32 _height;
        private Boolean _isChanged;

        private Rectangle _changedRect;
    }
}
