/*
 * Short-backed module states where INIT through INTERLOCKED count up implicitly from 1 to 6 and
 * ERROR is 99.
 */
namespace Seltevik.PLC.Data;

public enum ModuleStateEnum : short
{
    DISABLED =0,  
    INIT ,  
    SETUP ,  
    IDLE ,  
    MANUAL ,  
    AUTOMATIC ,  
    INTERLOCKED ,  
    ERROR=99      
}
