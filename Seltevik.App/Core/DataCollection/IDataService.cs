/*
 * Operations for persisting machine variable values and production records.
 */
namespace Seltevik.App.Core.DataCollection
{
    public interface IDataService
    {
        void Initialize();
        void Dispose();
        void SetValue(VariableName vn, long value);
        void SetProductionData(ProductionData productionData);
    }
}
