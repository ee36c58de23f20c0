/*
 * Holds arrays of instance data, runtime package indices and instancing package lists for one
 * material block, all null until assigned.
 */
using System.Collections.Generic;
namespace Reptile
{
    public class MaterialBlock
    {
        public InstanceData[] instanceData = null; 
 
        public int[] runtimePackageIndex = null; 
        public List<InstancingPackage>[] packageList = null; //instance package
    }
}
