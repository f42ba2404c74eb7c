/*
 * Contract for refetching data until accepted: fetch, test, then deliver.
 */
namespace SolneRo.Api.InterfaceExceptionRefresh
{
    interface IDataUnupdatedExceptionHandling
    {
        bool UpdateJudgment(object data);

        void UpdateSuccess();

        object GetData();
    }
}
