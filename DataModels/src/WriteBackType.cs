/*
 * Lists writeback record kinds as an enum, each with an explicit integer value from 0 to 10.
 */
namespace DataModels
{
    public enum WriteBackType
    {
        Patient = 0,
        Appointment = 1,
        Payment = 2,
        Adjustment = 3,
        Document = 4,
        UpdatePatient = 5,
        UpdateAppointment = 6,
        Notes=7,
        TreatmentPlan=8,
        Procedure=9,
        PerioChart=10

    }
}
