/*
 * Wraps one SQL text in SqlQuery, with no checks in this model.
 */
namespace DataModels.CRMModels
{
    public class QueryModel
    {
        public string SqlQuery { get; set; }
    }
}
