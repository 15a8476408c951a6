namespace ZalnoRen.Models
{
}
