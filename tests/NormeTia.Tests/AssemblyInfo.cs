using Xunit;

// The app under test is one process-wide Xamarin.Forms application, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
