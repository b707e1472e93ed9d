/*
 * Picks the processor for a blob URI: a FileContentsDbUri is served by the
 * BlobApiFileContentsProcessor taken from the service container, and any other URI goes to the
 * base factory.
 */
using System;
using Briraria.Delo.Platform.Storage.Services.Blob.BlobUris;
using Briraria.Platform.Storage.Blob.BlobApiProcessors;
using Briraria.Platform.Storage.Blob.BlobUris;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.Platform.Storage.Services.Blob.BlobApiProcessors
{
    public class DeloBlobApiProcessorFactory : BlobApiProcessorFactory
    {
        private readonly IServiceProvider _serviceProvider;

        public DeloBlobApiProcessorFactory(IServiceProvider serviceProvider) : base(serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public override BlobApiProcessor CreateFor(BlobUri uri)
        {
            if (uri is FileContentsDbUri)
            {
                // GetRequiredService throws if no such processor is registered, so that
                // registration must exist.
                return _serviceProvider.GetRequiredService<BlobApiFileContentsProcessor>();
            }

            return base.CreateFor(uri);
        }
    }
}
